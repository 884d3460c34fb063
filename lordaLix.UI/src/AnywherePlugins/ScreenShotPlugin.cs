/*
 * Captures the screen, or takes a base64 image supplied by the page, and either returns it
 * directly or uploads a resized copy through FileService. TakeScreenshot base64-encodes a capture
 * and returns it. Upload_Screenshot and Upload_Long_Screenshot both read relPath, fileName and
 * fileExt from JSON data, or treat plain-text data as relPath. They then shrink the image to at
 * most 1024 by 1024 at img_quality and copy it into a fresh array with readStream. Last, they
 * upload it and return the upload result together with the full-size image. Each method reports
 * through DispatchPluginResult with the request's callback id, and any failure becomes an Error
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using static lordaLix.UI.AnywherePlugins.ImagePlugin;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Native.Utils;

namespace lordaLix.UI.AnywherePlugins
{
    class ScreenShotPlugin : PluginBase
    {
        /// <summary>
        /// JPEG-style quality passed to the resizer; images are also bounded to 1024 by 1024.
        /// </summary>
        private int img_quality = 50;

        public async void TakeScreenshot(PluginRequest requestData)
        {
            try
            {
                // The captured bytes are base64-encoded at once; a failure in capturing or
                // encoding goes to the catch and is returned as an Error.
                var screenshot = Convert.ToBase64String(await DependencyService.Get<IScreenShot>().CaptureAsync());

                if (screenshot == null)
                {
                    DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.NoResult));
                    return;
                }

                // Serializing a string yields a quoted JSON string literal, so the page receives
                // "\"abc...\"" rather than the bare base64 text.
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Ok, JsonConvert.SerializeObject(screenshot)));
            }
            catch (Exception ex)
            {
                // Unlike the other plugins, this failure is not logged; it is only sent back to
                // the page.
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }

        /// <summary>
        /// A cheap shape check on the brackets only; the text is still parsed afterwards and can
        /// fail there.
        /// </summary>
        bool IsJson(string str)
        {
            str = str.Trim();

            // && binds tighter than ||, so each bracket pair is tested as a unit; " {a} " gives
            // true after trimming, while "[1}" gives false.
            return (str.StartsWith("{") && str.EndsWith("}"))
                || str.StartsWith("[") && str.EndsWith("]");
        }

        /// <summary>
        /// Returns null rather than throwing when resizing fails.
        /// </summary>
        protected async Task<byte[]> ResizeImage(byte[] imageData, int imagequality)
        {
            byte[] resizedImage = null;
            try
            {
                resizedImage = await ImageResizer.ResizedImage(imageData, 1024, 1024, imagequality);
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is swallowed, so callers must
                // expect a null array.
                AppManager.Timber.Log(LogSeverity.Warn, "[ImagePlugin] ResizeImage Exception = " + ex.Message);
            }
            return resizedImage;
        }

        /// <summary>
        /// Copies the stream in 16 KB chunks and disposes the input stream.
        /// </summary>
        static byte[] readStream(Stream input)
        {
            // The buffer is reused for every read; a Read returning 0 marks the end of the stream.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                input.Dispose();
                // ToArray copies the written bytes into a new array of exactly the copied length.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Uses the image sent in fileBase64 instead of capturing the screen.
        /// </summary>
        public async void Upload_Long_Screenshot(PluginRequest options)
        {
            try
            {
                // With no data, all four values stay empty strings.
                string relPath = string.Empty;
                string fileName = string.Empty;
                string fileExt = string.Empty;
                string fileBase64 = string.Empty;

                try
                {
                    if (!string.IsNullOrEmpty(options.data))
                    {
                        if (IsJson(options.data))
                        {
                            var jobj = JObject.Parse(options.data);

                            if (jobj.ContainsKey("relPath"))
                            {
                                relPath = jobj.GetValue("relPath").ToString();
                            }
                            if (jobj.ContainsKey("fileName"))
                            {
                                fileName = jobj.GetValue("fileName").ToString();
                            }
                            if (jobj.ContainsKey("fileExt"))
                            {
                                fileExt = jobj.GetValue("fileExt").ToString();
                            }
                            if (jobj.ContainsKey("fileBase64"))
                            {
                                fileBase64 = jobj.GetValue("fileBase64").ToString();

                            }
                        }
                        else
                        {
                            // Non-JSON data is taken whole as the relative path, and the file name
                            // and extension stay empty.
                            relPath = options.data;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors are passed to the outer catch and end as an Error result for
                    // the page.
                    throw ex;
                }
                // Keeps only the text after the last comma, so a data-URI prefix such as
                // "data:image/png;base64," is dropped.
                foreach (var s in fileBase64.Split(','))
                {
                    fileBase64 = s;
                }
                var FileResponse = new Dictionary<String, Object>();
                // Base64 text that is not valid throws a FormatException here, which is reported
                // as an Error.
                var imageData = Convert.FromBase64String(fileBase64);
                // ImageResizer is called directly rather than through ResizeImage, so a failed
                // resize throws here instead of giving null.
                var resizedimage = await ImageResizer.ResizedImage(imageData, 1024, 1024, img_quality);
                // The resized bytes are wrapped in a MemoryStream and copied into a new array by
                // readStream, which also disposes the stream.
                var resized = readStream(new MemoryStream(resizedimage, 0, resizedimage.Length));

                if (imageData != null)
                {
                    // Removes the extension text from the name, then joins the distinct pieces;
                    // "a.png" with ".png" becomes "a", and the extension is appended again for
                    // upload.
                    var FileNameModified = String.Join("", fileName.Split(new String[] { fileExt }, StringSplitOptions.None).Distinct());

                    AppManager.Timber?.Log(LogSeverity.Warn, "[Screenshot Plugin][Upload] FileName " + FileNameModified + fileExt + " ");

                    // The resized copy is uploaded under the rebuilt name, with relPath as its
                    // location and fileExt as its type argument.
                    var imageAttach_response = await FileService.UploadFile(FileNameModified + fileExt, fileExt, resized, relPath);

                    FileResponse["uploadResult"] = imageAttach_response;
                    // The page receives the original image, not the resized copy that was
                    // uploaded.
                    FileResponse["data"] = Convert.ToBase64String(imageData);

                    // The page gets a JSON object with two keys: "uploadResult" holds the upload
                    // service's reply and "data" holds the base64 image.
                    var serializedResponse = JsonConvert.SerializeObject(FileResponse);
                    var pluginResult = new PluginResult(options.hdr.CallbackId, PluginResult.Status.Ok, serializedResponse);

                    DispatchPluginResult(pluginResult);
                }
            }
            catch (Exception ex)
            {
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }

        /// <summary>
        /// Captures the current screen instead of reading an image from the request; the data only
        /// gives the path, name and extension.
        /// </summary>
        public async void Upload_Screenshot(PluginRequest options)
        {
            try
            {
                string relPath = string.Empty;
                string fileName = string.Empty;
                string fileExt = string.Empty;

                try
                {
                    if (!string.IsNullOrEmpty(options.data))
                    {
                        if (IsJson(options.data))
                        {
                            var jobj = JObject.Parse(options.data);

                            if (jobj.ContainsKey("relPath"))
                            {
                                relPath = jobj.GetValue("relPath").ToString();
                            }
                            if (jobj.ContainsKey("fileName"))
                            {
                                fileName = jobj.GetValue("fileName").ToString();
                            }
                            if (jobj.ContainsKey("fileExt"))
                            {
                                fileExt = jobj.GetValue("fileExt").ToString();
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
                var FileResponse = new Dictionary<String, Object>();
                // The capture is awaited first, so the screen is taken after the request data has
                // been read.
                var imageData = await DependencyService.Get<IScreenShot>().CaptureAsync();
                // The wrapper is used here, so a resize failure is logged and gives null instead
                // of throwing at once.
                var resizedimage = await ResizeImage(imageData, img_quality);
                // If ResizeImage returned null, this throws and is reported as an error.
                var resized = readStream(new MemoryStream(resizedimage, 0, resizedimage.Length));

                if (imageData != null)
                {
                    var FileNameModified = String.Join("", fileName.Split(new String[] { fileExt }, StringSplitOptions.None).Distinct());

                    AppManager.Timber?.Log(LogSeverity.Warn, "[Screenshot Plugin][Upload] FileName " + FileNameModified + fileExt + " ");

                    // The upload is awaited before the result is built, so the page hears back
                    // only after the upload finishes.
                    var imageAttach_response = await FileService.UploadFile(FileNameModified + fileExt, fileExt, resized, relPath);

                    FileResponse["uploadResult"] = imageAttach_response;
                    // The full-size capture is returned, not the resized copy that was uploaded.
                    FileResponse["data"] = Convert.ToBase64String(imageData);

                    var serializedResponse = JsonConvert.SerializeObject(FileResponse);
                    var pluginResult = new PluginResult(options.hdr.CallbackId, PluginResult.Status.Ok, serializedResponse);

                    DispatchPluginResult(pluginResult);
                }
            }
            catch (Exception ex)
            {
                // Failures in capturing, resizing, copying or uploading all end here as a single
                // Error result.
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }
    }
}
