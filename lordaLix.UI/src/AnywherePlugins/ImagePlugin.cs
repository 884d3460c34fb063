/*
 * Picks or captures a photo on Android, shrinks it, turns it upright from its EXIF orientation,
 * re-encodes it as JPEG and uploads it through FileService. It also downloads stored images,
 * either to show in a popup or to return as Base64. Each public request handler parses an optional
 * JSON payload from PluginRequest.data, does its work, and reports back by dispatching a
 * PluginResult keyed by the request's callback id; failures are mostly reported as
 * EXEC_EXCEPTION_RAISED. Upload and UploadAndGet get their file through GetMediaFile, whose
 * chooser depends on the browse field, while CameraUpload captures directly. The preview, browse
 * and img_quality fields are shared instance state: Upload writes them, and they stay in force for
 * later UploadAndGet and GetMediaFile calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Xamarin.Essentials;
using lordaLix.RT;
using lordaLix.RT.Library;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Android.Media;
using System.Linq;

namespace lordaLix.UI.AnywherePlugins
{
    public class ImagePlugin : PluginBase
    {
        #region variables 
        /// <summary>
        /// Whether upload results include the JPEG bytes as Base64 under previewImage. Only Upload
        /// sets it, and both Upload and UploadAndGet read it, so a preview request stays on for
        /// later UploadAndGet calls until an Upload payload turns it off.
        /// </summary>
        private bool preview;
        /// <summary>
        /// Default server folder used when a request names no relPath, or, in ShowImage and
        /// GetImage, names an empty one.
        /// </summary>
        private readonly string IMAGE_ROOT_PATH = "images";
        /// <summary>
        /// Action-sheet label that is also the value compared against the user's returned choice in
        /// GetMediaFile.
        /// </summary>
        private static readonly string PICK_FROM_GALLERY = "Choose from Library";
        private static readonly string OPEN_CAMERA = "Take Photo";
        /// <summary>
        /// When true, GetMediaFile shows a chooser; when false, it goes straight to the camera.
        /// Only Upload changes it, and the new value persists on this instance.
        /// </summary>
        private bool browse = true;
        /// <summary>
        /// JPEG quality handed to Bitmap.Compress by Upload and UploadAndGet. It starts at 50 and
        /// keeps whatever value the last Upload payload supplied.
        /// </summary>
        private int img_quality=50;
        #endregion
        #region constructor
        public ImagePlugin()
        {
        }
        #endregion
        #region plugin public methods

        /// <summary>
        /// Captures a photo with the camera and uploads it. Unlike Upload, it reads its options
        /// into locals, so it neither reads nor changes the shared fields.
        /// </summary>
        public async Task CameraUpload(PluginRequest requestData)
        {
            Dictionary<string, Object> uploadResult = new Dictionary<string, Object>();
            var relPath = IMAGE_ROOT_PATH;
            // These locals shadow the fields of the same name, so options sent here apply to this
            // call only.
            var preview = false;
            var img_quality = 50;
            var fileName = string.Empty;
            try
            {
                // Options are read only when the payload looks like JSON. Any other payload leaves
                // every default in place, whereas Upload treats plain text as the folder.
                if (!string.IsNullOrEmpty(requestData.data) && this.IsJson(requestData.data))
                {
                    JObject json = JObject.Parse(requestData.data);
                    if (json.ContainsKey("relPath"))
                    {
                        relPath = json.GetValue("relPath").ToString();
                    }
                    if (json.ContainsKey("browse"))
                    {
                        var browse = Convert.ToBoolean(json.GetValue("browse"));
                    }
                    if (json.ContainsKey("preview"))
                    {
                        preview = Convert.ToBoolean(json.GetValue("preview"));
                    }
                    if (json.ContainsKey("img_quality"))
                    {
                        img_quality = Convert.ToInt32(json.GetValue("img_quality"));
                    }
                }

                // On devices without capture support, nothing is captured and the method ends in
                // the NO_RESULT dispatch after the try block.
                if (MediaPicker.IsCaptureSupported)
                {
                    AppManager.Timber.Log(LogSeverity.Debug, "[CameraPlugin] Take photo starts");
                    FileResult result = await MediaPicker.CapturePhotoAsync(null);
                    if (result != null)
                    {
                        var fullPath = result.FullPath;
                        fileName = System.IO.Path.GetFileName(result.FullPath);
                        var fileExt = System.IO.Path.GetExtension(result.FullPath);
                        // The first decode reads only the image bounds, so width and height are
                        // known without allocating pixels for a full-size photo.
                        var options = new BitmapFactory.Options { InJustDecodeBounds = true };

                        BitmapFactory.DecodeFile(fullPath, options);

                        var height = options.OutHeight;
                        var width = options.OutWidth;
                        var inSampleSize = 1;
                        var reqHeight = 1024;
                        var reqWidth = 1024;
                        // Picks a subsample factor from the longer side by integer division. A
                        // 4000x3000 photo gives 4000/1024 = 3, while a 1500x1000 one gives 1 and
                        // is decoded at full size. Android's decoder rounds the factor down to a
                        // power of two, so 3 acts as 2 and yields 2000x1500.
                        if (height > reqHeight || width > reqWidth)
                        {
                            if (width > height)
                                inSampleSize = width / reqWidth;
                            else
                                inSampleSize = height / reqHeight;
                        }
                        options.InSampleSize = inSampleSize;
                        // Turning bounds-only mode off before the second decode is what makes that
                        // call return real pixels.
                        options.InJustDecodeBounds = false;
                        var bitmap = BitmapFactory.DecodeFile(fullPath, options);
                        // Create a matrix for the manipulation
                        Matrix matrix = new Matrix();

                        ExifInterface ei = new ExifInterface(fullPath);

                        // A missing orientation tag reads as Undefined, which is then treated as
                        // Normal, so the image is left unrotated.
                        var orientation = (Android.Media.Orientation)ei.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Undefined);
                        AppManager.Timber.Log(LogSeverity.Warn, "[ImagePlugin.CameraUpload] Orientation: " + orientation.ToString());
                        if (orientation == Android.Media.Orientation.Undefined)
                        {
                            orientation = Android.Media.Orientation.Normal;
                        }
                        // Rotate180 and Rotate270 get those angles and Normal gets none. Every
                        // other tag value, Rotate90 and the mirrored values included, falls to the
                        // 90 degree default.
                        switch (orientation)
                        {
                            case Android.Media.Orientation.Rotate180:
                                matrix.PreRotate(180);
                                break;
                            case Android.Media.Orientation.Rotate270:
                                matrix.PreRotate(270);
                                break;
                            case Android.Media.Orientation.Normal:
                                break;
                            default:
                                matrix.PreRotate(90);
                                break;
                        }
                        // Applies the rotation by building a new bitmap. A 90 or 270 degree turn
                        // swaps the sides, so a 2000x1500 decode becomes 1500x2000.
                        bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                        AppManager.Timber.Log(LogSeverity.Warn, "[ImagePlugin.CameraUpload] newBitmap.Width: " + bitmap.Width.ToString()+ " newBitmap.Height: " + bitmap.Height.ToString());
                        matrix.Dispose();
                        matrix = null;

                        byte[] newImageData;
                        using (var memoryStram = new MemoryStream())
                        {
                            //compression
                            bitmap.Compress(Bitmap.CompressFormat.Jpeg, img_quality, memoryStram);
                            // Recycling right after Compress frees the pixel memory before the
                            // upload; the bitmap is not touched after this point.
                            bitmap.Recycle();
                            bitmap.Dispose();
                            newImageData = memoryStram.ToArray();

                        }
                        if (newImageData != null)
                        {
                            string[] array = { fileExt };
                            // Strips the extension by splitting on it and rejoining the distinct
                            // pieces. IMG_1.jpg split on .jpg gives IMG_1 and an empty string,
                            // which join back to IMG_1; the extension is then reappended for the
                            // upload name.
                            var fileNameOnly = string.Join("", fileName.Split(array, StringSplitOptions.None).Distinct());
                            AppManager.Timber?.Log(LogSeverity.Warn, "[ImagePlugin][CameraUpload] FileName " + fileNameOnly + fileExt + " ");
                            // The stored name reuses the picked file's original extension, while
                            // the bytes sent are the JPEG data produced above.
                            var response = await FileService.UploadFile(fileNameOnly + fileExt, fileExt, newImageData, relPath);
                            uploadResult["uploadResult"] = response;
                            // The preview is the compressed upload data, not the original file.
                            if (preview)
                            {
                                uploadResult["previewImage"] = Convert.ToBase64String(newImageData);
                            }
                            // Success serializes a dictionary holding uploadResult and, when asked
                            // for, previewImage, then returns so nothing further is dispatched.
                            base.DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.PASS, JsonConvert.SerializeObject(uploadResult)));
                            return;
                        }
                        else
                        {
                            base.DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.NO_RESULT));
                        }
                    }
                    else
                    {
                        base.DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.NO_RESULT));
                    }
                }
                else
                {
                    // Only logged here; the caller still receives NO_RESULT from the dispatch
                    // after the try block.
                    AppManager.Timber.Log(LogSeverity.Debug, "[CameraPlugin][CameraUpload] Camera Is Not Supported ");
                }
            }catch(Exception ex)
            {
                // Any failure while parsing, decoding or uploading lands here and is reported as
                // EXEC_EXCEPTION_RAISED with the exception attached.
                AppManager.Timber.Log(LogSeverity.Debug, ex);
                base.DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.EXEC_EXCEPTION_RAISED, ex));
            }
            // Every path that has not returned after the PASS dispatch reaches this line,
            // including the unsupported-camera path.
            base.DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.NO_RESULT));
        }
        /// <summary>
        /// Gets a picture through GetMediaFile, then shrinks, rotates, compresses and uploads it.
        /// Unlike CameraUpload, it writes the browse, preview and img_quality fields, so its
        /// options carry over to later calls on this instance.
        /// </summary>
        public async Task Upload(PluginRequest options)
        {
            try
            {
                var relPath = IMAGE_ROOT_PATH;
                try
                {
                    if (!string.IsNullOrEmpty(options.data))
                    {
                        // A payload that is not JSON-shaped is taken as the folder itself, so a
                        // plain string payload becomes relPath unchanged.
                        if (this.IsJson(options.data))
                        {
                            // Text that starts and ends with braces but is not valid JSON makes
                            // Parse throw; the outer catch then reports EXEC_EXCEPTION_RAISED.
                            JObject json = JObject.Parse(options.data);
                            if (json.ContainsKey("relPath"))
                            {
                                relPath = json.GetValue("relPath").ToString();
                            }
                            if (json.ContainsKey("browse"))
                            {
                                // Written to the field before GetMediaFile runs, because
                                // GetMediaFile reads browse rather than taking it as a parameter.
                                browse = Convert.ToBoolean(json.GetValue("browse"));
                            }
                            if (json.ContainsKey("preview"))
                            {
                                preview = Convert.ToBoolean(json.GetValue("preview"));
                            }

                            if (json.ContainsKey("img_quality"))
                            {
                                img_quality = Convert.ToInt32(json.GetValue("img_quality"));
                            }
                        }
                        else
                        {
                            relPath = options.data;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                Dictionary<string, Object> uploadResult = new Dictionary<string, Object>();
                // A null result, such as from cancelling the chooser, ends in NO_RESULT.
                var file = await GetMediaFile(options);
                if (file != null)
                {
                    var fullPath = file.FullPath;
                    var fileName = System.IO.Path.GetFileName(file.FullPath);
                    var fileExt = System.IO.Path.GetExtension(file.FullPath);
                    // Same two-pass decode, power-of-two subsampling and EXIF rotation as
                    // CameraUpload, applied here to the picked or captured file.
                    var bitmapOptions = new BitmapFactory.Options { InJustDecodeBounds = true };

                    BitmapFactory.DecodeFile(fullPath, bitmapOptions);

                    var height = bitmapOptions.OutHeight;
                    var width = bitmapOptions.OutWidth;
                    var inSampleSize = 1;
                    var reqHeight = 1024;
                    var reqWidth = 1024;
                    if (height > reqHeight || width > reqWidth)
                    {
                        if (width > height)
                            inSampleSize = width / reqWidth;
                        else
                            inSampleSize = height / reqHeight;
                    }
                    bitmapOptions.InSampleSize = inSampleSize;
                    bitmapOptions.InJustDecodeBounds = false;
                    var bitmap = BitmapFactory.DecodeFile(fullPath, bitmapOptions);
                    // Create a matrix for the manipulation
                    Matrix matrix = new Matrix();

                    ExifInterface ei = new ExifInterface(fullPath);

                    var orientation = (Android.Media.Orientation)ei.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Undefined);
                    AppManager.Timber.Log(LogSeverity.Warn, "[ImagePlugin.Upload] Orientation: " + orientation.ToString());
                    if (orientation == Android.Media.Orientation.Undefined)
                    {
                        orientation = Android.Media.Orientation.Normal;
                    }
                    switch (orientation)
                    {
                        case Android.Media.Orientation.Rotate180:
                            matrix.PreRotate(180);
                            break;
                        case Android.Media.Orientation.Rotate270:
                            matrix.PreRotate(270);
                            break;
                        case Android.Media.Orientation.Normal:
                            break;
                        default:
                            matrix.PreRotate(90);
                            break;
                    }

                    bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                    AppManager.Timber.Log(LogSeverity.Warn, "[ImagePlugin.Upload] newBitmap.Width: " + bitmap.Width.ToString() + " newBitmap.Height: " + bitmap.Height.ToString());
                    matrix.Dispose();
                    matrix = null;

                    // Compression below uses the img_quality field, which this call may have just
                    // overwritten from the payload.
                    byte[] newImageData;
                    using (var memoryStram = new MemoryStream())
                    {
                        // compression
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, img_quality, memoryStram);
                        bitmap.Recycle();
                        bitmap.Dispose();
                        newImageData = memoryStram.ToArray();
                    }
                    if (newImageData != null)
                    {
                        string[] array = { fileExt };
                        var fileNameOnly = string.Join("", fileName.Split(array, StringSplitOptions.None).Distinct());
                        AppManager.Timber?.Log(LogSeverity.Debug, "[ImagePlugin][Upload] FileName " + fileNameOnly + fileExt + " ");
                        var response = await FileService.UploadFile(fileNameOnly + fileExt, fileExt, newImageData, relPath);
                        uploadResult["uploadResult"] = response;
                        if (preview)
                        {
                            uploadResult["previewImage"] = Convert.ToBase64String(newImageData);
                        }
                        // This does not return, but every later branch is an else, so only one
                        // result is dispatched per call.
                        base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.PASS, JsonConvert.SerializeObject(uploadResult)));
                    }
                    else
                    {
                        base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.NO_RESULT));
                    }
                }
                else
                {
                    base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.NO_RESULT));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from option parsing, picking, decoding or uploading all end here.
                base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.EXEC_EXCEPTION_RAISED, ex));
            }
        }
        /// <summary>
        /// Checks only the outer brackets after trimming, so arrays and malformed text both pass,
        /// and JObject.Parse is left to reject them. Callers test for null or empty first, because
        /// Trim on null would throw.
        /// </summary>
        private bool IsJson(string str)
        {
            str = str.Trim();
            return ((str.StartsWith("{") && str.EndsWith("}"))
            || (str.StartsWith("[") && str.EndsWith("]")));
        }

        /// <summary>
        /// Same pipeline as Upload, but only relPath is read from the payload; quality, preview and
        /// browse come from whatever the fields hold. Being async void, it cannot be awaited and
        /// its exceptions are not observable by callers, so every outcome reaches them only through
        /// the dispatched PluginResult.
        /// </summary>
        public async void UploadAndGet(PluginRequest options)
        {
            try
            {
                var relPath = IMAGE_ROOT_PATH;
                try
                {
                    if (!string.IsNullOrEmpty(options.data))
                    {
                        if (IsJson(options.data))
                        {
                            var json = JObject.Parse(options.data);
                            if (json.ContainsKey("relPath"))
                            {
                                relPath = json.GetValue("relPath").ToString();
                            }
                        }
                        else
                        {
                            relPath = options.data;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                Dictionary<string, Object> uploadResult = new Dictionary<string, Object>();
                var file = await GetMediaFile(options);
                if (file != null)
                {
                    // image file is picked from the Gallery or Camera and is available 
                    var filePath = file.FullPath;
                    var fileName = System.IO.Path.GetFileName(file.FullPath);
                    var fileExt = System.IO.Path.GetExtension(file.FullPath);
                    // readStream reads this stream to the end and disposes it.
                    var inputStream = await file.OpenReadAsync();
                    byte[] imagebytes = readStream(inputStream);
                    AppManager.Timber.Log(LogSeverity.Warn, "[ImagePlugin][UploadAndGet] Original Bytes length = " + imagebytes.Length.ToString());
                    var bitmapOptions = new BitmapFactory.Options { InJustDecodeBounds = true };

                    BitmapFactory.DecodeFile(filePath, bitmapOptions);

                    var height = bitmapOptions.OutHeight;
                    var width = bitmapOptions.OutWidth;
                    var inSampleSize = 1;
                    var reqHeight = 1024;
                    var reqWidth = 1024;
                    if (height > reqHeight || width > reqWidth)
                    {
                        if (width > height)
                            inSampleSize = width / reqWidth;
                        else
                            inSampleSize = height / reqHeight;
                    }
                    bitmapOptions.InSampleSize = inSampleSize;
                    bitmapOptions.InJustDecodeBounds = false;
                    var bitmap = BitmapFactory.DecodeFile(filePath, bitmapOptions);
                    // Create a matrix for the manipulation
                    Matrix matrix = new Matrix();
                    ExifInterface ei = new ExifInterface(filePath);

                    var orientation = (Android.Media.Orientation)ei.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Undefined);
                    AppManager.Timber.Log(LogSeverity.Warn, "[ImagePlugin][UploadAndGet] Orientation: " + orientation.ToString());
                    if (orientation == Android.Media.Orientation.Undefined)
                    {
                        orientation = Android.Media.Orientation.Normal;
                    } 
                    switch (orientation)
                    {
                        case Android.Media.Orientation.Rotate180:
                                matrix.PreRotate(180);
                            break;
                        case Android.Media.Orientation.Rotate270:
                                matrix.PreRotate(270);
                            break;
                        case Android.Media.Orientation.Normal:
                            break;
                        default:
                                matrix.PreRotate(90);
                            break;
                    }
                    bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                    AppManager.Timber.Log(LogSeverity.Warn, "[ImagePlugin][UploadAndGet] newBitmap.Width: " + bitmap.Width.ToString() + " newBitmap.Height: " + bitmap.Height.ToString());
                    matrix.Dispose();
                    matrix = null;

                    // img_quality here and preview below are the fields, which this method never
                    // sets. They stay at 50 and false unless an Upload call on this instance
                    // changed them.
                    byte[] newImageData;
                    using (var memoryStram = new MemoryStream())
                    {
                        //compression
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, img_quality, memoryStram);
                        bitmap.Recycle();
                        bitmap.Dispose();
                        newImageData = memoryStram.ToArray();
                    }
                    if (newImageData != null)
                    {
                        string[] array = { fileExt };
                        var fileNameOnly = string.Join("", fileName.Split(array, StringSplitOptions.None).Distinct());
                        AppManager.Timber?.Log(LogSeverity.Warn, "[ImagePlugin][UploadAndGet] FileName " + fileNameOnly + fileExt + " ");
                        var response = await FileService.UploadFile(fileNameOnly + fileExt, fileExt, newImageData, relPath);
                        uploadResult["uploadResult"] = response;
                        if (preview)
                        {
                            uploadResult["previewImage"] = Convert.ToBase64String(newImageData);
                        }
                        base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.PASS, JsonConvert.SerializeObject(uploadResult)));

                    }
                    else
                    {
                        base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.NO_RESULT));
                    }
                }
                else
                {
                    base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.NO_RESULT));
                }
            }
            catch (Exception ex)
            {
                base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.EXEC_EXCEPTION_RAISED, ex));
            }
        }

        /// <summary>
        /// Downloads an image and hands it to the attachment popup. Success dispatches nothing, so
        /// the caller's callback fires only on failure.
        /// </summary>
        public async Task ShowImage(PluginRequest options)
        {
            try
            {
                if (!string.IsNullOrEmpty(options.data))
                {
                    var json = JObject.Parse(options.data);
                    // GetValue returns null for a missing key, so a payload without fileId or
                    // relPath fails at ToString and is reported as an exception. Only an empty
                    // relPath falls back to the default folder.
                    var fileId = json.GetValue("fileId").ToString();
                    var relPath = json.GetValue("relPath").ToString();
                    if (string.IsNullOrEmpty(relPath))
                    {
                        relPath = IMAGE_ROOT_PATH;
                    }
                    if (string.IsNullOrEmpty(fileId))
                    {
                        throw new Exception("fileId cant be null");
                    }
                    var fileStream = await FileService.DownloadFile(relPath, fileId);
                    // The downloaded stream is passed to the popup as is and is not disposed here.
                    ShowAttachmentPopup(fileStream);
                }
                else
                {
                    throw new Exception("FileId can't be empty!");
                }
            }
            catch (Exception ex)
            {
                base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.EXEC_EXCEPTION_RAISED, ex));
            }
        }

        /// <summary>
        /// Downloads an image and returns its bytes as Base64 under a data key. Key handling
        /// matches ShowImage: missing keys throw, and an empty relPath uses the default.
        /// </summary>
        public async Task GetImage(PluginRequest options)
        {
            try
            {

                Dictionary<string, Object> imageResult = new Dictionary<string, Object>();
                if (!string.IsNullOrEmpty(options.data))
                {
                    var json = JObject.Parse(options.data);
                    var fileId = json.GetValue("fileId").ToString();
                    var relPath = json.GetValue("relPath").ToString();
                    if (string.IsNullOrEmpty(relPath))
                    {
                        relPath = IMAGE_ROOT_PATH;
                    }
                    if (string.IsNullOrEmpty(fileId))
                    {
                        throw new Exception("fileId can't be null");
                    }
                    var fileStream = await FileService.DownloadFile(relPath, fileId);
                    // When the download yields null, the dictionary stays empty and the caller
                    // gets PASS with an empty JSON object, {}.
                    if (fileStream != null)
                    {
                        var imageString = string.Empty;
                        try
                        {
                            var imageBytes = new byte[fileStream.Length];
                            // readStream consumes and disposes the download stream.
                            imageString = Convert.ToBase64String(readStream(fileStream));
                            imageResult.Add("data", imageString);
                        }
                        catch (Exception ex)
                        {
                            AppManager.Timber.Log(LogSeverity.Debug, "ImagePlugin.GetImage" + ex.Message);
                            // The original exception is logged and replaced by a generic one,
                            // which the outer catch dispatches as EXEC_EXCEPTION_RAISED.
                            throw new Exception("Error while reading image stream");
                        }
                    }
                    base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.PASS, JsonConvert.SerializeObject(imageResult)));
                }
                else
                {
                    throw new Exception("FileId can't be empty!");
                }
            }
            catch (Exception ex)
            {
                base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.EXEC_EXCEPTION_RAISED, ex));
            }
        }

        #endregion
        #region private methods

        /// <summary>
        /// Lets the user choose gallery or camera when browse is true, or goes straight to the
        /// camera when it is false. Returns null when the chooser is cancelled or dismissed.
        /// </summary>
        public async Task<FileResult> GetMediaFile(PluginRequest options)
        {
            try
            {
                var result = "";
                FileResult fr = null;
                if (browse)     // Flag true for gallery
                {
                    // Open chooser dialog box and wait for result based on user selection
                    if (MediaPicker.IsCaptureSupported)
                    {
                        // The camera option is offered only where capture is supported; the
                        // gallery option is always listed.
                        result = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Select File", "Cancel", null, OPEN_CAMERA, PICK_FROM_GALLERY);
                    }
                    else
                    {
                        result = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Select File", "Cancel", null, PICK_FROM_GALLERY);
                    }
                    // A cancelled or dismissed sheet skips both pickers and falls through to
                    // return null.
                    if (result != null && !string.IsNullOrEmpty(result) && !result.Equals("cancel", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Any choice other than the gallery label is treated as the camera.
                        if (result.Equals(PICK_FROM_GALLERY, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Gallery path
                            fr = await MediaPicker.PickPhotoAsync(null);
                        }
                        else
                        {
                            // Camera path
                            fr = await MediaPicker.CapturePhotoAsync(null);
                        }
                        return fr;
                    }
                }
                else
                {
                    fr = await MediaPicker.CapturePhotoAsync(null);
                    return fr;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

            return null;
        }
        /// <summary>
        /// Copies a stream into a byte array in 16 KB chunks until Read returns 0; a 40 KB stream
        /// is read as 16, 16 and 8 KB. It disposes the input, so callers must not use that stream
        /// afterwards.
        /// </summary>
        private static byte[] readStream(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                input.Dispose();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Displays the image popup that was downloaded.
        /// </summary>
        private void ShowAttachmentPopup(Stream imageStream)
        {
            try
            {
                // Acts only when the main page is a MasterDetailPage whose detail is a VWWebPage,
                // and otherwise returns quietly. It first closes the master pane by clearing
                // IsPresented.
                if (Xamarin.Forms.Application.Current.MainPage is MasterDetailPage masterDetailPage)
                {
                    masterDetailPage.IsPresented = false;
                    Page detailPage = masterDetailPage.Detail;
                    if (detailPage is VWWebPage)
                    {
                        (detailPage as VWWebPage).ShowAttachmentPopup(imageStream);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Fits image bytes to 1024 by 1024 through ImageResizer. On failure it logs and returns
        /// null, so callers must handle a null array.
        /// </summary>
        protected async Task<byte[]> ResizeImage(byte[] imageData, int imagequality)
        {
            byte[] resizedImage = null;
            try
            {
                resizedImage = await ImageResizer
                                         .ResizeImage(imageData, 1024, 1024, imagequality);
                var base64String = Convert.ToBase64String(resizedImage);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[ImagePlugin] ResizeImage Exception = " + ex.Message);
            }
            return resizedImage;
        }
        #endregion
        /// <summary>
        /// Static helpers that do their bitmap work on a pool thread through Task.Run. Both return
        /// null when the input is null or when decoding or compressing throws.
        /// </summary>
        public static class ImageResizer
        {
            static ImageResizer()
            {
            }

            /// <summary>
            /// Input wider than tall is rotated 90 degrees and re-encoded at its own size, so width
            /// and height apply only to portrait or square input. That input is stretched to
            /// exactly width by height regardless of aspect ratio: 600x800 becomes 1024x1024 when
            /// called from ResizeImage.
            /// </summary>
            public static async Task<byte[]> ResizeImage(byte[] imageData, float width, float height, int imagequality)
            {
                byte[] IBytes = null;

                // Create a matrix for the manipulation
                Matrix matrix = new Matrix();

                await Task.Run(() =>
                {
                    try
                    {

                        var sdkVersion = Android.OS.Build.VERSION.SdkInt;
                        var model = DeviceInfo.Model;
                        var devicename = DeviceInfo.Name;

                        if (imageData != null)
                        {
                            // DecodeByteArray returns null for undecodable data; the Width read
                            // below then throws, and the catch leaves the result null.
                            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
                            if (originalImage.Width > originalImage.Height)
                            {
                                matrix.PostRotate(90);
                                // Filtering is on for this rotation, and the sides swap, so
                                // 4000x3000 becomes 3000x4000.
                                originalImage = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
                                MemoryStream rotatedStream = new MemoryStream();
                                originalImage.Compress(Bitmap.CompressFormat.Jpeg, imagequality, rotatedStream);
                                IBytes = rotatedStream.ToArray();
                            }
                            else
                            {
                                var imgString = Convert.ToBase64String(imageData);
                                if (originalImage != null)
                                {
                                    // Scaling ignores aspect ratio and uses no filtering.
                                    Bitmap newImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);
                                    using (var ms = new MemoryStream())
                                    {
                                        //compression
                                        newImage.Compress(Bitmap.CompressFormat.Jpeg, imagequality, ms);
                                        IBytes = ms.ToArray();
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AppManager.Timber.Log(LogSeverity.Debug, "[ImagePlugin] ResizeImage Exception in compresion" + e.Message);
                    }
                });


                return IBytes;
            }

            /// <summary>
            /// Stretches the image to exactly width by height with no rotation, then JPEG-encodes
            /// it at the given quality; 800x600 asked for 1024x1024 gives a 1024x1024 result.
            /// </summary>
            public static async Task<byte[]> ResizedImage(byte[] imageData, float width, float height, int imagequality)
            {
                byte[] IBytes = null;
                // Create a matrix for the manipulation
                Matrix matrix = new Matrix();
                await Task.Run(() =>
                {
                    try
                    {
                        if (imageData != null)
                        {
                            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
                            var imgString = Convert.ToBase64String(imageData);
                            if (originalImage != null)
                            {
                                Bitmap newImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);
                                using (var ms = new MemoryStream())
                                {
                                    //compression
                                    newImage.Compress(Bitmap.CompressFormat.Jpeg, imagequality, ms);
                                    IBytes = ms.ToArray();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AppManager.Timber.Log(LogSeverity.Debug, "[ImagePlugin] ResizedImage Exception in compresion" + e.Message);
                    }

                });

                return IBytes;
            }
        }
    }
}
