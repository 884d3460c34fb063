// Stand-in for Xamarin.GooglePlayServices.Vision: Android.Gms.Vision (camera source, detectors, trackers) with Barcodes and Faces.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Gms.Vision
{
    public enum CameraFacing
    {
        Back = 0,
        Front = 1,
    }

    /// <summary>An image handed to a detector.</summary>
    public class Frame : Java.Lang.Object
    {
        Frame(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public class Builder : Java.Lang.Object
        {
            Bitmap bitmap;

            public virtual Builder SetBitmap(Bitmap image)
            {
                bitmap = image;
                return this;
            }

            public virtual Frame Build()
            {
                if (bitmap == null)
                    throw new Java.Lang.IllegalStateException("Missing image data.  Call either setBitmap or setImageData to specify the image");
                return new Frame(bitmap);
            }
        }
    }

    /// <summary>
    /// A detector. The stand-in device has no vision models: IsOperational is false, and a detector finds nothing in a frame.
    /// </summary>
    public abstract class Detector : Java.Lang.Object
    {
        public IProcessor Processor { get; private set; }

        public virtual bool IsOperational => false;

        public virtual SparseArray Detect(Frame frame) => new SparseArray();

        public virtual void SetProcessor(IProcessor processor) => Processor = processor;

        public virtual void Release()
        {
        }

        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            public Detections(SparseArray detectedItems)
            {
                DetectedItems = detectedItems;
            }

            public SparseArray DetectedItems { get; }
        }
    }

    public class MultiDetector : Detector
    {
        readonly List<Detector> detectors;

        MultiDetector(List<Detector> detectors)
        {
            this.detectors = detectors;
        }

        public override bool IsOperational => detectors.TrueForAll(d => d.IsOperational);

        /// <summary>The detections of every detector, one after another.</summary>
        public override SparseArray Detect(Frame frame)
        {
            var all = new SparseArray();
            foreach (Detector detector in detectors)
            {
                SparseArray found = detector.Detect(frame);
                // Keys are renumbered by position across all detectors, not the tracking ids Play
                // Services gives. If the first detector finds two items and the second finds one,
                // the keys are 0, 1, 2, and key 0 in the next frame need not be the same item.
                for (int i = 0; i < found.Size(); i++)
                    all.Put(all.Size(), found.ValueAt(i));
            }
            return all;
        }

        public class Builder : Java.Lang.Object
        {
            readonly List<Detector> detectors = new List<Detector>();

            public virtual Builder Add(Detector detector)
            {
                detectors.Add(detector);
                return this;
            }

            public virtual MultiDetector Build()
            {
                if (detectors.Count == 0)
                    throw new Java.Lang.RuntimeException("No underlying detectors added to MultiDetector.");
                return new MultiDetector(detectors);
            }
        }
    }

    public class Tracker : Java.Lang.Object
    {
        public virtual void OnNewItem(int idValue, Java.Lang.Object item)
        {
        }

        public virtual void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
        }

        public virtual void OnMissing(Detector.Detections detections)
        {
        }

        public virtual void OnDone()
        {
        }
    }

    /// <summary>Hands each detected item to a tracker made for it by the factory.</summary>
    public class MultiProcessor : Java.Lang.Object, Detector.IProcessor
    {
        readonly IFactory factory;
        readonly Dictionary<int, Tracker> trackers = new Dictionary<int, Tracker>();

        MultiProcessor(IFactory factory)
        {
            this.factory = factory;
        }

        public void ReceiveDetections(Detector.Detections detections)
        {
            var seen = new HashSet<int>();
            SparseArray items = detections.DetectedItems;
            for (int i = 0; i < items.Size(); i++)
            {
                int id = items.KeyAt(i);
                seen.Add(id);
                if (!trackers.TryGetValue(id, out Tracker tracker))
                {
                    trackers[id] = tracker = factory.Create(items.ValueAt(i));
                    tracker.OnNewItem(id, items.ValueAt(i));
                }
                tracker.OnUpdate(detections, items.ValueAt(i));
            }
            foreach (int id in new List<int>(trackers.Keys))
            {
                if (seen.Contains(id))
                    continue;
                // An item ends on the first frame it is missing. Play Services' MultiProcessor
                // keeps the tracker through a gap of missing frames before calling OnDone.
                trackers[id].OnMissing(detections);
                trackers[id].OnDone();
                trackers.Remove(id);
            }
        }

        public void Release()
        {
            foreach (Tracker tracker in trackers.Values)
                tracker.OnDone();
            trackers.Clear();
        }

        public interface IFactory
        {
            Tracker Create(Java.Lang.Object item);
        }

        public class Builder : Java.Lang.Object
        {
            readonly IFactory factory;

            public Builder(IFactory factory)
            {
                this.factory = factory;
            }

            public virtual MultiProcessor Build() => new MultiProcessor(factory);
        }
    }

    /// <summary>
    /// A camera feeding a detector. The device's camera sees Scene, the picture the host puts before it (blank until then);
    /// TakePicture hands that picture, as JPEG, to the callback.
    /// </summary>
    public class CameraSource : Java.Lang.Object
    {
        CameraSource(Detector detector)
        {
            Detector = detector;
        }

        public Detector Detector { get; }
        public CameraFacing CameraFacing { get; private set; }
        public Android.Gms.Common.Images.Size PreviewSize { get; private set; }
        public bool IsStarted { get; private set; }

        /// <summary>What the device's camera sees (set by the host's scan command).</summary>
        public static Bitmap Scene { get; set; }

        /// <summary>
        /// Start only raises IsStarted, and any surface holder is ignored. Unlike Play Services, no
        /// preview frames reach the detector, so its processor never gets detections from this
        /// camera.
        /// </summary>
        public virtual CameraSource Start()
        {
            IsStarted = true;
            return this;
        }

        public virtual CameraSource Start(Android.Views.ISurfaceHolder surfaceHolder) => Start();

        public virtual void Stop() => IsStarted = false;

        public virtual void Release() => Stop();

        public virtual void TakePicture(IShutterCallback shutter, IPictureCallback callback)
        {
            if (!IsStarted)
                throw new Java.Lang.RuntimeException("takePicture failed");
            shutter?.OnShutter();
            // This is not a capture. The picture is Scene, or if none is set, a blank bitmap of
            // the requested preview size (640 by 480 when none was requested).
            Bitmap picture = Scene ?? Bitmap.CreateBitmap(PreviewSize?.Width ?? 640, PreviewSize?.Height ?? 480, Bitmap.Config.Argb8888);
            using (var jpeg = new System.IO.MemoryStream())
            {
                picture.Compress(Bitmap.CompressFormat.Jpeg, 95, jpeg);
                callback?.OnPictureTaken(jpeg.ToArray());
            }
        }

        public interface IShutterCallback
        {
            void OnShutter();
        }

        public interface IPictureCallback
        {
            void OnPictureTaken(byte[] data);
        }

        public class Builder : Java.Lang.Object
        {
            readonly CameraSource source;

            public Builder(Context context, Detector detector)
            {
                if (context == null)
                    throw new Java.Lang.IllegalArgumentException("No context supplied.");
                if (detector == null)
                    throw new Java.Lang.IllegalArgumentException("No detector supplied.");
                source = new CameraSource(detector);
            }

            public virtual Builder SetFacing(CameraFacing facing) { source.CameraFacing = facing; return this; }
            /// <summary>
            /// Stored as requested, whereas Play Services picks the supported camera size nearest
            /// to it.
            /// </summary>
            public virtual Builder SetRequestedPreviewSize(int width, int height) { source.PreviewSize = new Android.Gms.Common.Images.Size(width, height); return this; }
            /// <summary>
            /// Frame rate and autofocus are ignored in this stub, unlike Play Services, which
            /// applies them to the camera.
            /// </summary>
            public virtual Builder SetRequestedFps(float fps) => this;
            public virtual Builder SetAutoFocusEnabled(bool autoFocusEnabled) => this;
            public virtual CameraSource Build() => source;
        }
    }
}

namespace Android.Gms.Common.Images
{
    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    public class Barcode : Java.Lang.Object
    {
        public const int QrCode = 256;

        public Rect BoundingBox { get; set; }
        public int Format { get; set; }
        public int ValueFormat { get; set; }
        public string DisplayValue { get; set; }
        public string RawValue { get; set; }
    }

    /// <summary>Finds the barcodes in a frame's bitmap with ZXing.Net (turned any way), with Google's format numbers.</summary>
    public class BarcodeDetector : Detector
    {
        static readonly Dictionary<ZXing.BarcodeFormat, int> Formats = new Dictionary<ZXing.BarcodeFormat, int>
        {
            [ZXing.BarcodeFormat.CODE_128] = 1, [ZXing.BarcodeFormat.CODE_39] = 2, [ZXing.BarcodeFormat.CODE_93] = 4,
            [ZXing.BarcodeFormat.CODABAR] = 8, [ZXing.BarcodeFormat.DATA_MATRIX] = 16, [ZXing.BarcodeFormat.EAN_13] = 32,
            [ZXing.BarcodeFormat.EAN_8] = 64, [ZXing.BarcodeFormat.ITF] = 128, [ZXing.BarcodeFormat.QR_CODE] = 256,
            [ZXing.BarcodeFormat.UPC_A] = 512, [ZXing.BarcodeFormat.UPC_E] = 1024, [ZXing.BarcodeFormat.PDF_417] = 2048,
            [ZXing.BarcodeFormat.AZTEC] = 4096,
        };

        static readonly Dictionary<ZXing.Client.Result.ParsedResultType, int> ValueFormats = new Dictionary<ZXing.Client.Result.ParsedResultType, int>
        {
            [ZXing.Client.Result.ParsedResultType.ADDRESSBOOK] = 1, [ZXing.Client.Result.ParsedResultType.EMAIL_ADDRESS] = 2,
            [ZXing.Client.Result.ParsedResultType.ISBN] = 3, [ZXing.Client.Result.ParsedResultType.TEL] = 4,
            [ZXing.Client.Result.ParsedResultType.PRODUCT] = 5, [ZXing.Client.Result.ParsedResultType.SMS] = 6,
            [ZXing.Client.Result.ParsedResultType.TEXT] = 7, [ZXing.Client.Result.ParsedResultType.URI] = 8,
            [ZXing.Client.Result.ParsedResultType.WIFI] = 9, [ZXing.Client.Result.ParsedResultType.GEO] = 10,
            [ZXing.Client.Result.ParsedResultType.CALENDAR] = 11,
        };

        BarcodeDetector()
        {
        }

        public override bool IsOperational => true;

        public override SparseArray Detect(Frame frame)
        {
            Bitmap bitmap = frame.Bitmap;
            int[] pixels = new int[bitmap.Width * bitmap.Height];
            bitmap.GetPixels(pixels, 0, bitmap.Width, 0, 0, bitmap.Width, bitmap.Height);
            byte[] bgra = new byte[pixels.Length * 4];
            Buffer.BlockCopy(pixels, 0, bgra, 0, bgra.Length);
            var reader = new ZXing.BarcodeReaderGeneric { AutoRotate = true };
            reader.Options.TryHarder = true;
            var found = new SparseArray();
            foreach (ZXing.Result result in reader.DecodeMultiple(new ZXing.RGBLuminanceSource(bgra, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32)) ?? new ZXing.Result[0])
            {
                var type = ZXing.Client.Result.ResultParser.parseResult(result).Type;
                // BoundingBox stays null here, whereas Play Services sets each barcode's box. A
                // ZXing format missing from Formats becomes 0, and a parsed type missing from
                // ValueFormats takes the number the table gives TEXT.
                found.Put(found.Size(), new Barcode
                {
                    Format = Formats.TryGetValue(result.BarcodeFormat, out int format) ? format : 0,
                    ValueFormat = ValueFormats.TryGetValue(type, out int valueFormat) ? valueFormat : 7,
                    RawValue = result.Text,
                    DisplayValue = result.Text,
                });
            }
            return found;
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public virtual BarcodeDetector Build() => new BarcodeDetector();
        }
    }
}

namespace Android.Gms.Vision.Faces
{
    public enum ClassificationType
    {
        All = 1,
        None = 0,
    }

    public class Face : Java.Lang.Object
    {
        public PointF Position { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float IsLeftEyeOpenProbability { get; set; } = -1f;
        public float IsRightEyeOpenProbability { get; set; } = -1f;
    }

    public class FaceDetector : Detector
    {
        FaceDetector()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            /// <summary>
            /// The classification type is ignored. This detector inherits the empty Detect and
            /// false IsOperational, so it never finds a face.
            /// </summary>
            public virtual Builder SetClassificationType(ClassificationType classificationType) => this;

            public virtual FaceDetector Build() => new FaceDetector();
        }
    }
}
