/*
 * Gives the hosting page an image as Base64 text inside a JSON object of the form {"data": "..."}.
 * The image is either a camera capture, which is shrunk and re-encoded as JPEG, or a gallery pick,
 * which is sent as its original bytes. Both paths read the chosen file fully through readStream
 * and answer under the request's callback id. TakePhoto passes the bytes through ResizeImage. That
 * method reads the image's dimensions without decoding pixels and works out a scale that fits 1024
 * by 1024. ImageResizer then decodes, scales and compresses on a worker thread. Resize failures
 * are only logged and give null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using lordaLix.RT;
using lordaLix.RT.Library;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace lordaLix.UI.AnywherePlugins
{
    public class CameraPlugin : PluginBase
    {
        /// <summary>
        /// JPEG quality passed to Bitmap.Compress for captured photos. Android takes 0 to 100, and
        /// lower values give smaller files.
        /// </summary>
        private int quality = 15;

        /// <summary>
        /// Capture from Camera
        /// </summary>
        /// <returns>The photo async.</returns>
        /// <param name="requestData">Request data.</param>
        public async void TakePhoto(PluginRequest requestData)
        {
            Dictionary<string, object> imageResult = new Dictionary<string, object>();
            string imageString = string.Empty;
            byte[] mediaBytes = null;
            byte[] ResizedImage = null;
            try
            {
                // When capture is unsupported nothing is attempted, and only the NO_RESULT at the
                // end of the method is sent.
                if (MediaPicker.IsCaptureSupported)
                {
                    AppManager.Timber.Log(LogSeverity.Info, $"[CameraPlugin] Take photo starts");
                    FileResult photo = await MediaPicker.CapturePhotoAsync();
                    // A null FileResult, which the picker returns when the user cancels, leaves
                    // mediaBytes null.
                    if (photo != null)
                    {
                        mediaBytes = readStream(await photo.OpenReadAsync());
                    }

                    if (mediaBytes != null)
                    {
                        AppManager.Timber.Log(LogSeverity.Info, $"[CameraPlugin] Original Bytes length = {mediaBytes.Length}");
                        // Only captured photos are resized; the fixed quality field is the
                        // compression level used.
                        ResizedImage = await ResizeImage(mediaBytes, quality);
                        AppManager.Timber.Log(LogSeverity.Info, $"[CameraPlugin] ResizeImage length = {ResizedImage.Length}");
                    }
                    else
                    {
                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.NO_RESULT));
                    }

                    if (ResizedImage != null)
                    {
                        // Base64 encoding of the JPEG runs on a thread-pool thread. The await
                        // makes sure the dictionary is filled before it is serialized below.
                        await Task.Run(() =>
                        {
                            imageString = Convert.ToBase64String(ResizedImage);
                            imageResult.Add("data", imageString);
                        });
                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK, JsonConvert.SerializeObject(imageResult)));
                        // Returning here skips the NO_RESULT dispatch at the end of the method.
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.ERROR, ex));
            }
            // Reached whenever no OK result was returned above.
            DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.NO_RESULT));
            return;
        }

        /// <summary>
        /// Select image from the photo gallery
        /// </summary>
        /// <param name="requestData">Request data.</param>
        public async void PickPhoto(PluginRequest requestData)
        {
            Dictionary<string, object> imageResult = new Dictionary<string, object>();
            byte[] mediaBytes = null;
            try
            {
                // Gallery picking is also gated on IsCaptureSupported, so a device that cannot
                // capture gets only NO_RESULT here as well.
                if (MediaPicker.IsCaptureSupported)
                {
                    FileResult photo = await MediaPicker.PickPhotoAsync();
                    if (photo != null)
                    {
                        mediaBytes = readStream(await photo.OpenReadAsync());
                    }
                    if (mediaBytes != null)
                    {
                        var imageString = string.Empty;
                        // Picked images are encoded as they are, with no resizing or
                        // recompression, so the payload size follows the original file.
                        imageString = Convert.ToBase64String(mediaBytes);
                        imageResult.Add("data", imageString);
                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK, JsonConvert.SerializeObject(imageResult)));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.ERROR, ex));
            }
            DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.NO_RESULT));
            return;
        }

        /// <summary>
        /// Copies the stream into a byte array in 16 KiB chunks until Read returns 0. It disposes
        /// the input stream itself, so callers must not use the stream afterwards.
        /// </summary>
        private static byte[] readStream(Stream input)
        {
            var buffer = new byte[16 * 1024];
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
        /// Returns null instead of throwing when reading the bounds or resizing fails; the failure
        /// is only logged.
        /// </summary>
        protected async Task<byte[]> ResizeImage(byte[] imageData, int imagequality)
        {
            byte[] resizedImage = null;
            try
            {
                // Scales to fit within 1024 by 1024, keeping the aspect ratio.
                var bounds = new BitmapFactory.Options { InJustDecodeBounds = true };
                // With InJustDecodeBounds set, only OutWidth and OutHeight are filled and no pixel
                // bitmap is allocated.
                BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, bounds);
                // The smaller ratio fits the longer side to 1024. For example, 4000x3000 gives
                // scale 0.256 and a 1024x768 target. Smaller images get a scale above 1 and are
                // enlarged, so 800x600 also becomes 1024x768.
                float scale = Math.Min(1024f / bounds.OutWidth, 1024f / bounds.OutHeight);
                // Math.Max keeps each target dimension at least 1, because CreateScaledBitmap
                // rejects sizes of zero.
                resizedImage = await ImageResizer.ResizeImage(imageData, Math.Max(1f, bounds.OutWidth * scale), Math.Max(1f, bounds.OutHeight * scale), imagequality);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, $"[ImagePlugin] ResizeImage Exception = {ex.Message}");
            }
            return resizedImage;
        }

        /// <summary>
        /// Decodes, scales and JPEG-compresses off the calling thread. It returns null for null
        /// input, for data BitmapFactory cannot decode, and for any exception.
        /// </summary>
        public static class ImageResizer
        {
            public static async Task<byte[]> ResizeImage(byte[] imageData, float width, float height, int imagequality)
            {
                byte[] IBytes = null;
                await Task.Run(() =>
                {
                    try
                    {
                        if (imageData != null)
                        {
                            Bitmap resizedImage;
                            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

                            if (originalImage != null)
                            {
                                // Width and height are truncated to int, so 767.9 becomes 767.
                                // Passing false turns off bilinear filtering during scaling.
                                resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    // The compressed JPEG bytes written to the memory stream
                                    // become the method's result.
                                    resizedImage.Compress(Bitmap.CompressFormat.Jpeg, imagequality, ms);
                                    IBytes = ms.ToArray();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber.Log(LogSeverity.Info, $"[ImagePlugin] ResizeImage Exception in compresion{ex.Message}");
                    }
                });

                return IBytes;
            }
        }
    }
}
