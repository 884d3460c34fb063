/*
 * Runs a Google Mobile Services Vision camera scan inside a Xamarin.Forms view. When an element is
 * first attached, it inflates the Barcode layout and reads the static VWCameraScanView.Typeofscan.
 * For "Barcode" it builds a barcode detector on the back camera; for "Face" it builds a face
 * detector on the front camera. It then starts the preview under a graphic overlay. While the
 * camera runs, the MultiProcessor asks this renderer for trackers, and the renderer hands each
 * request to GraphicTrackerFactory. Still pictures come back through OnPictureTaken. Barcode
 * pictures are decoded, run through the same MultiDetector and sent to the element as JSON. Face
 * pictures go to ManualFaceClient, whose result code returns to HandledFace. Element attachment
 * sets _cameraSource, MDetector, displayMetrics and scantype, and every later step reads them.
 */
using System;
using Android.Content;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.OS;
using Android.Runtime;
using Android.Gms.Vision.Faces;
using Android.Util;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT.Library;
using System.IO;
using Android.Graphics;
using Application = Android.App.Application;
using lordaLix.RT;
using Newtonsoft.Json;
using Android.Views;

[assembly: Xamarin.Forms.ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.VWCameraScanView), typeof(lordaLix.Droid.Library.Renderers.BarcodeScannerActivity))]
namespace lordaLix.Droid.Library.Renderers
{
    public class BarcodeScannerActivity : ViewRenderer<VWCameraScanView, LinearLayout>, MultiProcessor.IFactory, CameraSource.IPictureCallback
    {
        /// <summary>
        /// Preview view found in the inflated layout; it holds the overlay and is started together
        /// with the camera source by StartCameraSource.
        /// </summary>
        private CameraSourcePreview _preview;
        private GraphicOverlay _graphicOverlay;
        /// <summary>
        /// Wraps the barcode detector; it feeds the camera source and Detect reuses it on still
        /// pictures. It is assigned only in barcode mode.
        /// </summary>
        private MultiDetector MDetector;
        /// <summary>
        /// Null until an operational detector is found, and set back to null when StartCameraSource
        /// fails.
        /// </summary>
        private CameraSource _cameraSource;
        /// <summary>
        /// Built after _cameraSource so the face trackers it creates receive the camera; Create
        /// forwards every tracker request here.
        /// </summary>
        private GraphicTrackerFactory TrackerFactory;
        /// <summary>
        /// Camera screen, kept so the retry paths can make it the native control again after the
        /// preview screen replaced it.
        /// </summary>
        private LinearLayout camera_PageLayout;
        /// <summary>
        /// Preview screen, inflated anew for every barcode picture; it holds the image view and the
        /// use-photo and retry buttons.
        /// </summary>
        private LinearLayout PageLayout;
        private LinearLayout Previewlayout;
        private LinearLayout Buttonlayout;
        private Button btnusephoto, btnretry;
        private ImageView PreviewImage;
        private ImageButton _btnCapture;
        /// <summary>
        /// Filled with the screen size in pixels when the camera is built. The same size is the
        /// requested preview size and the target size for decoding a captured picture.
        /// </summary>
        DisplayMetrics displayMetrics = new DisplayMetrics();
        /// <summary>
        /// Copied once from the static VWCameraScanView.Typeofscan. Only "Barcode" and "Face" set
        /// up a camera; any other value shows the layout with no detector.
        /// </summary>
        private string scantype = "";
        /// <summary>
        /// Last result code handed to HandledFace; -1 before any arrives.
        /// </summary>
        private int detectionResponse = -1;

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // The base dispatch runs first and its result is returned unchanged, so the cleanup
            // below never changes whether the key counts as handled.
            bool handled = base.DispatchKeyEvent(e);
            try
            {
                // On key-up, Back releases the camera and disposes this renderer after the key has
                // gone to the base handler. _preview is used without a null check, and a resulting
                // exception is only logged.
                if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up)
                {
                    if (_cameraSource != null)
                    {
                        _cameraSource.Stop();
                    }
                    _preview.RemoveAllViews();
                    Dispose();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log($"Camera Rendrar: OnBackPress {ex.Message} ");
            }
            return handled;
        }
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<VWCameraScanView> e)
        {
            // The flag is set on every element change, including one that detaches the element.
            AppManager.IsCameraSource = true;
            base.OnElementChanged(e);

            try
            {
                // Only the first attachment, with no old element, builds the camera; a replaced or
                // removed element gets no further setup here.
                if (e.OldElement == null && e.NewElement != null)
                {
                    camera_PageLayout = (LinearLayout)LayoutInflater.From(Xamarin.Essentials.Platform.CurrentActivity).Inflate(Resource.Layout.Barcode, null, false);
                    _preview = camera_PageLayout.FindViewById<CameraSourcePreview>(Resource.Id.camera_preview);

                    // The overlay is created in code and added as a child of the preview, which
                    // then passes it to Start together with the camera.
                    _graphicOverlay = new GraphicOverlay(Application.Context, null);

                    _preview.AddView(_graphicOverlay);

                    _btnCapture = camera_PageLayout.FindViewById<ImageButton>(Resource.Id.Capture);
                    _btnCapture.SetImageResource(Resource.Drawable.Camera_images);

                    // The scan type is read from a static on the Forms control class, not from the
                    // element, so it has to be set before this renderer attaches.
                    scantype = VWCameraScanView.Typeofscan;

                    if (scantype == "Barcode")
                    {
                        BarcodeDetector barcodeDetector = new BarcodeDetector.Builder(Application.Context).Build();
                        // The MultiProcessor takes this renderer as its tracker factory, so each
                        // barcode seen in the live preview gets a tracker through Create.
                        barcodeDetector.SetProcessor(new MultiProcessor.Builder(this).Build());
                        MDetector = new MultiDetector.Builder().Add(barcodeDetector).Build();
                        // If the detector is not operational, the method logs and returns at once.
                        // That skips the capture handler and SetNativeControl, so no layout is
                        // shown.
                        if (barcodeDetector.IsOperational)
                        {
                            Xamarin.Essentials.Platform.CurrentActivity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                            // Requests a preview the size of the screen, 30 fps, with the back
                            // camera and autofocus on.
                            _cameraSource = new CameraSource.Builder(Application.Context, MDetector)
                               .SetRequestedPreviewSize(displayMetrics.WidthPixels, displayMetrics.HeightPixels)
                               .SetFacing(CameraFacing.Back).SetRequestedFps(30.0f).SetAutoFocusEnabled(true).Build();
                            TrackerFactory = new GraphicTrackerFactory(_graphicOverlay, scantype, _cameraSource, HandledFace);

                            StartCameraSource();
                        }
                        else
                        {
                            AppManager.Timber.Log(Severity: LogSeverity.Error, Message: "CameraSourcePreview.OnElementChanged Detector Not Operational! ");
                            return;
                        }
                        // Each tap requests a still picture with no shutter callback. The bytes
                        // come back through OnPictureTaken because this renderer is the picture
                        // callback.
                        _btnCapture.Click += (object o, System.EventArgs e1) =>
                        {
                            try
                            {
                                _cameraSource.TakePicture(null, this);
                            }
                            catch (Exception ex)
                            {
                                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: "CameraSourcePreview._btnCapture " + ex.Message);
                            }
                        };
                    }
                    else if (scantype == "Face")
                    {
                        // Classification is turned on for all types. The face detector feeds the
                        // camera source directly, without a MultiDetector, so Detect cannot be
                        // used in this mode.
                        var faceDetector = new FaceDetector.Builder(Application.Context).SetClassificationType(ClassificationType.All).Build();

                        faceDetector.SetProcessor(new MultiProcessor.Builder(this).Build());
                        // The capture button is hidden; in face mode, HandledFace requests
                        // pictures.
                        _btnCapture.Visibility = ViewStates.Invisible;
                        if (faceDetector.IsOperational)
                        {
                            Xamarin.Essentials.Platform.CurrentActivity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                            // Front camera; autofocus is left at the builder default.
                            _cameraSource = new CameraSource.Builder(Application.Context, faceDetector)
                               .SetRequestedPreviewSize(displayMetrics.WidthPixels, displayMetrics.HeightPixels)
                               .SetFacing(CameraFacing.Front).SetRequestedFps(30.0f).Build();
                            TrackerFactory = new GraphicTrackerFactory(_graphicOverlay, scantype, _cameraSource, HandledFace);

                            StartCameraSource();
                        }
                        else
                        {
                            AppManager.Timber.Log(Severity: LogSeverity.Error, Message: "CameraSourcePreview.OnElementChanged Detector Not Operational! ");
                        }
                    }

                    // Also reached in face mode when the detector is not operational, and for any
                    // other scan type; in those cases the layout shows without a running camera.
                    SetNativeControl(camera_PageLayout);

                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: "CameraSourcePreview.ElementChanged " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the preview with the current _cameraSource and overlay. On failure it releases
        /// the camera and clears the field, so a later start or capture finds it null.
        /// </summary>
        private void StartCameraSource()
        {
            try
            {
                _preview.Start(_cameraSource, _graphicOverlay);
                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: "CameraSourcePreview.StartCameraSource camera Started");
            }

            catch (Exception ex)
            {
                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: "CameraSourcePreview.StartCameraSource " + ex.Message);
                _cameraSource.Release();
                _cameraSource = null;
            }
        }


        /// <summary>
        /// MultiProcessor factory callback. The detected item is ignored, and a new tracker of the
        /// current scan type is built for each new detection ID.
        /// </summary>
        public Android.Gms.Vision.Tracker Create(Java.Lang.Object item)
        {
            return TrackerFactory.Create(null);
        }


        /// <summary>
        /// Receives the captured picture bytes. In barcode mode it decodes and rotates the picture,
        /// stops the camera and runs Detect. Found codes go to the element through OnScan;
        /// otherwise the preview restarts. In face mode the camera stops and the bytes go to
        /// ManualFaceClient, which answers through HandledFace.
        /// </summary>
        public async void OnPictureTaken(byte[] bytes)
        {
            Bitmap bmp;
            if (scantype == "Barcode")
            {
                try
                {
                    PageLayout = (LinearLayout)LayoutInflater.From(Xamarin.Essentials.Platform.CurrentActivity).Inflate(Resource.Layout.BarcodePreview, null, false);
                    Previewlayout = PageLayout.FindViewById<LinearLayout>(Resource.Id.Previewlayout);
                    PreviewImage = Previewlayout.FindViewById<ImageView>(Resource.Id.PreviewImage);
                    Buttonlayout = PageLayout.FindViewById<LinearLayout>(Resource.Id.Buttonlayout);
                    btnusephoto = Buttonlayout.FindViewById<Button>(Resource.Id.btnusephoto);
                    btnretry = Buttonlayout.FindViewById<Button>(Resource.Id.btnretry);

                    // Decoding targets the screen size, so a large camera picture is reduced by a
                    // power of two before it is held as a bitmap.
                    bmp = DecodeSampledBitmapFromByteArray(bytes, displayMetrics.WidthPixels, displayMetrics.HeightPixels);
                    if (bmp != null)
                    {
                        EventArgs e = new EventArgs();

                        Android.Graphics.Matrix mat = new Android.Graphics.Matrix();
                        // The picture is turned 90 degrees before detection; CreateBitmap with
                        // filtering builds a new rotated bitmap.
                        mat.PostRotate(90);
                        bmp = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, mat, true);
                        // The camera is stopped before detection. It restarts only when nothing is
                        // found, so after a successful scan it stays stopped.
                        _cameraSource.Stop();
                        if (Tracker != null & bytes != null)
                        {
                            Barcodedata barcodedata = Detect(bmp);
                            PreviewImage.SetImageBitmap(null);
                            // The bitmap is recycled right after detection, once the preview image
                            // no longer refers to it.
                            if (!bmp.IsRecycled)
                            {
                                bmp.Recycle();
                            }
                            // Example: a picture with two codes gives two entries in data. Each
                            // entry carries the barcode format, value format and raw value, and
                            // all of them are serialized into one JSON string for OnScan.
                            if (barcodedata.data.Count > 0)
                            {
                                string barcode_Response = JsonConvert.SerializeObject(barcodedata).ToString();
                                Element.OnScan(e, barcode_Response);
                            }
                            else
                            {
                                // Nothing found: the preview restarts. The camera screen is still
                                // the native control in this branch, because the preview screen is
                                // shown only after a failed decode.
                                StartCameraSource();
                            }
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(Severity: LogSeverity.Error, Message: "BarcodeActivity.OnPictureTaken Bitmap is Null");
                        // Only a failed decode switches to the preview screen, where the retry and
                        // use-photo buttons are.
                        SetNativeControl(PageLayout);
                    }
                    // The handlers attach to the buttons of the layout inflated for this picture.
                    // Retry recycles the picture and returns to the live camera.
                    btnretry.Click += (object o, System.EventArgs e) =>
                    {
                        if (bmp != null && !bmp.IsRecycled)
                        {
                            bmp.Recycle();
                        }
                        SetNativeControl(camera_PageLayout);
                        StartCameraSource();
                    };
                    // Use-photo runs detection on the captured bitmap again and reports the result
                    // like the automatic path. If nothing is found, it goes back to the camera
                    // screen and restarts the preview.
                    btnusephoto.Click += (object o, System.EventArgs e) =>
                    {
                        try
                        {
                            if (_cameraSource != null)
                            {
                                _cameraSource.Stop();
                            }
                            if (Tracker != null & bytes != null)
                            {
                                Barcodedata barcodedata = Detect(bmp);
                                PreviewImage.SetImageBitmap(null);
                                if (bmp != null && !bmp.IsRecycled)
                                {
                                    bmp.Recycle();
                                }
                                if (barcodedata.data.Count > 0)
                                {
                                    string barcode_Response = JsonConvert.SerializeObject(barcodedata).ToString();
                                    Element.OnScan(e, barcode_Response);
                                }
                                else
                                {
                                    SetNativeControl(camera_PageLayout);
                                    StartCameraSource();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (bmp != null && !bmp.IsRecycled)
                            {
                                bmp.Recycle();
                            }
                            AppManager.Timber.Log(LogSeverity.Error, $"VWCameraSourcePreview.UsePhotoClick Exception :{ex.Message}");
                        }
                    };
                }
                catch (Exception ex)
                {
                    AppManager.Timber.Log(LogSeverity.Error, $"VWCameraSourcePreview.OnPictureTaken Exception :{ex.Message}");
                }
            }
            else if (scantype == "Face")
            {
                // Face mode: the camera stops while ManualFaceClient checks the picture, and
                // HandledFace restarts it when needed.
                _cameraSource.Stop();

                ManualFaceClient.DetectAndHandle(new MemoryStream(bytes), HandledFace);
            }
        }
        /// <summary>
        /// Result callback given to GraphicTrackerFactory and ManualFaceClient. Code 0 stops the
        /// camera and reports success to the element; 1 reports a mismatch and restarts the
        /// preview; 2 restarts the camera and takes another picture. For code 2 or an unknown code,
        /// only the default not-found text is logged.
        /// </summary>
        void HandledFace(object sender, int response)
        {
            VWCameraScanView view = Element as VWCameraScanView;
            detectionResponse = response;
            string msg = "Coludnt find any faces";
            if (response == 0)
            {
                msg = "Face succesfully detected!";
                _cameraSource.Stop();
                view.OnFaceDone(new System.EventArgs(), msg);
            }
            else if (response == 1)
            {
                msg = "Face didnt match!";
                view.OnFaceDone(new System.EventArgs(), msg);
                StartCameraSource();
            }
            else if (response == 2)
            {
                // OnPictureTaken has stopped the camera before the face check, so it is started
                // again before the picture is requested.
                StartCameraSource();
                _cameraSource.TakePicture(null, this);
            }
            AppManager.Timber.Log(LogSeverity.Error, $" ManualFaceClient.DetectAndHandle : :{msg}");
        }
        /// <summary>
        /// Runs MDetector once on a still bitmap and adds every non-null barcode in the returned
        /// SparseArray. A null bitmap, or an exception, returns the Barcodedata as constructed with
        /// nothing added, and callers treat that as nothing found.
        /// </summary>
        public Barcodedata Detect(Bitmap bmp)
        {
            var barcodedata = new Barcodedata();
            try
            {

                if (bmp != null)
                {
                    Android.Gms.Vision.Frame frame = new Frame.Builder().SetBitmap(bmp).Build();
                    SparseArray data = MDetector.Detect(frame);
                    for (int i = 0; i < data.Size(); i++)
                    {
                        Barcode barcode = (Barcode)data.ValueAt(i);
                        if (barcode != null)
                        {
                            BarcodeResultjson barcodeResultjson = new BarcodeResultjson
                            {
                                type = barcode.Format.ToString(),
                                sym = barcode.ValueFormat.ToString(),
                                value = barcode.RawValue

                            };
                            barcodedata.data.Add(barcodeResultjson);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"VWCameraSourcePreview.Detect Exception :{ex.Message}");
            }
            return barcodedata;

        }
        /// <summary>
        /// Two-pass decode. The first pass reads only the image bounds; CalculateInSampleSize then
        /// picks a power-of-two reduction, and the second pass decodes at that size. Returns null
        /// when the bytes are not an image or decoding throws, for example on null bytes.
        /// </summary>
        public static Bitmap DecodeSampledBitmapFromByteArray(byte[] bytes,
        int reqWidth, int reqHeight)
        {
            Bitmap bitmap = null;
            try
            {

                // First decode with inJustDecodeBounds=true to check dimensions
                BitmapFactory.Options options = new BitmapFactory.Options
                {
                    InJustDecodeBounds = true
                };
                BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);

                // Calculate inSampleSize
                options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

                // Decode bitmap with inSampleSize set
                options.InJustDecodeBounds = false;
                bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"VWCameraSourcePreview.DecodeSampledBitmapFromByteArray Exception :{ex.Message}");
            }
            return bitmap;
        }
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            int inSampleSize = 1;
            try
            {
                // Raw height and width of image
                int height = options.OutHeight;
                int width = options.OutWidth;

                // Example: a 4000x3000 image with a 1000x700 request gives halves of 2000x1500.
                // Factor 1 passes (1500>=700, 2000>=1000), giving 2; factor 2 passes (750, 1000),
                // giving 4; factor 4 fails (375<700). The result is 4, which decodes at 1000x750.
                // An image that already fits returns 1.
                if (height > reqHeight || width > reqWidth)
                {
                    int halfHeight = height / 2;
                    int halfWidth = width / 2;

                    // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                    // height and width larger than the requested height and width.
                    while ((halfHeight / inSampleSize) >= reqHeight
                            && (halfWidth / inSampleSize) >= reqWidth)
                    {
                        inSampleSize *= 2;
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"VWCameraSourcePreview.CalculateInSampleSize Exception :{ex.Message}");
            }
            return inSampleSize;
        }

    }

    /// <summary>
    /// Builds one tracker per call for the scan type given at construction. "Barcode" gives a
    /// tracker that draws on the overlay; "Face" gives one that also gets the camera source and the
    /// result handler; any other type gives null.
    /// </summary>
    class GraphicTrackerFactory : Java.Lang.Object, Android.Gms.Vision.MultiProcessor.IFactory
    {
        System.EventHandler<int> SucessHandler;
        public GraphicOverlay Overlay { get; private set; }
        public Android.Gms.Vision.CameraSource cameraSource { get; private set; }
        public string scanTpye { get; set; }
        public GraphicTrackerFactory(GraphicOverlay overlay, string scan_Type, Android.Gms.Vision.CameraSource cameraSource = null, EventHandler<int> SucessHandler = null)
        {
            Overlay = overlay;
            this.cameraSource = cameraSource;
            scanTpye = scan_Type;
            this.SucessHandler = SucessHandler;
        }
        public Tracker Create(Java.Lang.Object item = null)
        {
            if (scanTpye == "Barcode")
            {
                AppManager.Timber.Log(LogSeverity.Error, "GraphicTrackerFactory.Create Tracker Created");
                // The barcode tracker is given no camera source.
                return new GraphicBarcodeTracker(Overlay, null);
            }
            else if (scanTpye == "Face")
            {
                AppManager.Timber.Log(LogSeverity.Error, "GraphicTrackerFactory.Create Tracker Created");
                return new GraphicFaceTracker(Overlay, this.SucessHandler, cameraSource);
            }
            else
                return null;
        }
    }
    /// <summary>
    /// Shows one GraphicUpdate per tracked barcode. The graphic is added to the overlay and given
    /// the latest barcode on every update, and removed when the barcode goes missing or tracking
    /// ends.
    /// </summary>
    class GraphicBarcodeTracker : Tracker
    {
        GraphicOverlay mOverlay;
        Android.Gms.Vision.CameraSource mcamerasource;
        GraphicUpdate mGraphicUpdate;
        public GraphicBarcodeTracker(GraphicOverlay overlay, Android.Gms.Vision.CameraSource cameraSource = null, EventHandler<int> handler = null)
        {
            mcamerasource = cameraSource;
            mOverlay = overlay;
            mGraphicUpdate = new GraphicUpdate(overlay);

        }
        public override void OnNewItem(int idValue, Java.Lang.Object item)
        {
            try
            {
                AppManager.Timber.Log(LogSeverity.Error, $"GraphicBarcodeTracker.OnNewItem New Item Recived.ID={idValue.ToString()}");
            }
            catch (Exception)
            {

            }
        }
        public override void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
            mOverlay.Add(mGraphicUpdate);
            // The item is cast with as, so an item that is not a Barcode passes null to
            // UpdateBarc.
            mGraphicUpdate.UpdateBarc(item as Barcode);
            AppManager.Timber.Log(LogSeverity.Error, $"GraphicBarcodeTracker.OnUpdate Updating the tracker with Overlay");
        }
        public override void OnMissing(Detector.Detections detections)
        {
            mOverlay.Remove(mGraphicUpdate);
            AppManager.Timber.Log(LogSeverity.Error, $"GraphicBarcodeTracker.OnMissing Missing/Removing Overlay");
        }
        public override void OnDone()
        {
            mOverlay.Remove(mGraphicUpdate);
            AppManager.Timber.Log(LogSeverity.Error, $"GraphicBarcodeTracker.OnDone Complete");
        }
    }
}
