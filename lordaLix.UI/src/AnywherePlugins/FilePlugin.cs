/*
 * Connects plugin requests to FileService for downloading, saving, uploading and deleting files,
 * and reports each outcome through DispatchPluginResult with a callback id taken from the request
 * header. Each request carries JSON in options.data. The download and save-and-share paths write
 * into a local folder, then either show the file in a web page or pass its path to the platform in
 * a PROMPT_FILE intent. Uploading takes two steps: UploadFile stores the request in
 * AppManager.FileBrowse_plugin and the relative path in rel_path, then opens a file picker whose
 * callback, HandledStream, uploads the picked bytes and answers the stored request. The rel_path
 * field is shared by UploadFile, HandledStream and DeleteFile, and each of them resets it to null
 * when it finishes.
 */
using lordaLix.Forms.Library;
using lordaLix.RT;
using lordaLix.RT.Library;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace lordaLix.UI.AnywherePlugins
{
    public class FilePlugin : PluginBase
    {
        /// <summary>
        /// Relative path that UploadFile sets and HandledStream reads later, in the picker
        /// callback. A second UploadFile before the picker returns replaces the value the first
        /// upload will use.
        /// </summary>
        string rel_path;
        /// <summary>
        /// Result payload for uploads. It is created once per plugin instance, and only the
        /// "uploadResult" key is written, so each upload overwrites the previous value.
        /// </summary>
        Dictionary<string, object> Filedata;
        public FilePlugin()
        {
            Filedata = new Dictionary<string, object>();
        }

        /// <summary>
        /// Downloads one file by id and reports OK with a message naming the id; for fileId "42"
        /// the message is "&lt;42&gt; Downloaded Successfully!". Missing network and every other
        /// failure end in the catch, which reports APP_HANDLED_EX.
        /// </summary>
        public async Task DownloadFile(PluginRequest options)
        {
            try
            {
                if (Network.HasConnectivity())
                {
                    JObject joData = JObject.Parse(options.data);
                    // A missing key makes GetValue return null, and the ToString call then throws;
                    // this lands in the same catch as the blank-id check below.
                    string _fileId = joData.GetValue("fileId").ToString();
                    string _relPath = joData.GetValue("relPath").ToString();
                    if (string.IsNullOrEmpty(_fileId))
                        throw new Exception("FileId Cannot Be Blank!");

                    // The folder is created and then emptied before each download, so only the
                    // latest downloaded file is kept there. If StorageHelper is null the path
                    // becomes just "/Norvano".
                    string downloadFolder = AppManager.StorageHelper?.GetAppFolder() + "/Norvano";
                    AppManager.StorageHelper?.CreateFolder(downloadFolder);
                    AppManager.StorageHelper?.ClearFolder(downloadFolder);

                    // The local path returned by the download is not included in the result
                    // message.
                    await FileService.FileToLocalDownloads(downloadFolder, _relPath, _fileId);
                    DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.OK, "<" + _fileId + "> Downloaded Successfully!"));
                }
                else
                    throw new Exception("Not Connected to Network");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.DownloadFile] Exception", ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// Downloads like DownloadFile, then picks one of three outcomes: inline image, inline PDF,
        /// or the platform prompt intent. The success paths return without calling
        /// DispatchPluginResult; only failures report a result.
        /// </summary>
        public async Task DownloadAndShare(PluginRequest options)
        {
            try
            {
                if (Network.HasConnectivity())
                {
                    JObject joData = JObject.Parse(options.data);
                    string _fileId = joData.GetValue("fileId").ToString();
                    string _relPath = joData.GetValue("relPath").ToString();
                    if (string.IsNullOrEmpty(_fileId))
                        throw new Exception("FileId Cannot Be Blank!");

                    string downloadFolder = AppManager.StorageHelper?.GetAppFolder() + "/Norvano";
                    AppManager.StorageHelper?.CreateFolder(downloadFolder);
                    AppManager.StorageHelper?.ClearFolder(downloadFolder);

                    string _fullPath = await FileService.FileToLocalDownloads(downloadFolder, _relPath, _fileId);

                    // The extension checks ignore case, so "scan.JPG" counts as an image. The
                    // as-casts give null when MainPage is not a MasterDetailPage or Detail is not
                    // a VWWebPage, and the exception that follows goes to the outer catch.
                    if (AppManager.IsViewDocsInline)
                    {
                        if (_fullPath.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) ||
                            _fullPath.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
                            _fullPath.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var page = Xamarin.Forms.Application.Current.MainPage as MasterDetailPage;
                            await (page.Detail as VWWebPage).LoadFileUrl(_fullPath);
                            return;
                        }
                    }

                    // A PDF is opened through a newly created VWWebPage rather than the current
                    // detail page.
                    if (AppManager.IsViewDocsInline && _fullPath.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        VWWebPage vwWebPage = new VWWebPage();
                        vwWebPage.NavigateToPdf(_fullPath);
                        return;
                    }

                    // Reached when inline viewing is off or the extension is not one of the four
                    // above. The intent data carries only the intent name and the local path.
                    var dicIntentDataOut = new Dictionary<string, string>();
                    dicIntentDataOut["IntentName"] = "PROMPT_FILE";
                    dicIntentDataOut["FilePath"] = _fullPath;

                    try
                    {
                        // The inner catch rethrows, so a failure to start the intent is reported
                        // by the outer catch.
                        DependencyService.Get<IActivityHelper>().StartIntent(dicIntentDataOut);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else
                    throw new Exception("Not Connected to Network");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.DownloadAndShare] Not Connected to Network", ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// Writes the fileData content from the request into the cleared download folder instead of
        /// downloading it, then prompts with the intent. It still requires connectivity, and unlike
        /// SaveAndShare it does not check fileData for emptiness.
        /// </summary>
        public async Task SaveAndShare_External(PluginRequest options)
        {
            try
            {
                if (Network.HasConnectivity())
                {
                    JObject joData = JObject.Parse(options.data);
                    string _fileId = joData.GetValue("fileId").ToString();
                    string _fileData = joData.GetValue("fileData").ToString();
                    if (string.IsNullOrEmpty(_fileId))
                        throw new Exception("FileId Cannot Be Blank!");

                    string downloadFolder = AppManager.StorageHelper?.GetAppFolder() + "/Norvano";
                    AppManager.StorageHelper?.CreateFolder(downloadFolder);
                    AppManager.StorageHelper?.ClearFolder(downloadFolder);

                    string _fullPath = await FileService.ContentToLocalDownloads_External(downloadFolder, _fileData, _fileId);

                    var dicIntentDataOut = new Dictionary<string, string>();
                    dicIntentDataOut["IntentName"] = "PROMPT_FILE";
                    dicIntentDataOut["FilePath"] = _fullPath;

                    try
                    {
                        DependencyService.Get<IActivityHelper>().StartIntent(dicIntentDataOut);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else
                    throw new Exception("Not Connected to Network");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.SaveAndShare_External] Not Connected to Network", ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// Writes the supplied content into a "Library" folder under internal storage and prompts
        /// with it. It has no connectivity check and does not clear the folder, and both fileId and
        /// fileData must be non-empty.
        /// </summary>
        public async Task SaveAndShare(PluginRequest options)
        {
            try
            {
                JObject joData = JObject.Parse(options.data);
                string _fileId = joData.GetValue("fileId").ToString();
                string _fileData = joData.GetValue("fileData").ToString();
                if (string.IsNullOrEmpty(_fileId))
                    throw new Exception("fileId cant be null/empty");

                if (string.IsNullOrEmpty(_fileData))
                    throw new Exception("fileData cant be null/empty");

                // A null StorageHelper leaves appFolder null, and Path.Combine then throws
                // ArgumentNullException, which is caught and reported below.
                var appFolder = AppManager.StorageHelper?.InternalStorage;

                string _fullPath = await FileService.ContentToLocalDownloads(Path.Combine(new string[] { appFolder, "Library" }), _fileData, _fileId);

                var dicIntentDataOut = new Dictionary<string, string>();
                dicIntentDataOut["IntentName"] = "PROMPT_FILE";
                dicIntentDataOut["FilePath"] = _fullPath;
                try
                {
                    DependencyService.Get<IActivityHelper>().StartIntent(dicIntentDataOut);
                }
                catch (Exception ex)
                {
                    // An intent failure is logged here and logged again by the outer catch before
                    // being reported.
                    AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.SaveAndShare] ", ex);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.SaveAndShare] ", ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// First step of an upload. The result is dispatched from HandledStream once a file is
        /// picked, not from this method.
        /// </summary>
        public async Task UploadFile(PluginRequest options)
        {
            try
            {
                // Stored globally so that HandledStream, which receives no request, can answer
                // with this request's callback id.
                AppManager.FileBrowse_plugin = options;
                JObject joData = JObject.Parse(options.data);

                // The key lookup ignores case. When relPath is absent, rel_path keeps its current
                // value, which is null after any earlier upload or delete.
                if (joData.GetValue("relPath", StringComparison.OrdinalIgnoreCase) != null)
                {
                    rel_path = joData.GetValue("relPath", StringComparison.OrdinalIgnoreCase).ToString();
                }
                await DependencyService.Get<IActivityHelper>().PickFile(HandledStream);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.UploadFile]", ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// Picker callback. It reads the stream, uploads it with the name and extension held by
        /// AppManager.fileSerciceHelper, sends the serialized Filedata, then clears that helper.
        /// The finally block resets rel_path whether the upload succeeded or failed.
        /// </summary>
        async void HandledStream(object sender, Stream stream)
        {
            byte[] fileBytes = null;
            try
            {
                // readStream returns null when reading fails; the log line then shows no size, and
                // the upload receives null bytes.
                fileBytes = readStream(stream);

                AppManager.Timber.Log("File Bytes Size " + fileBytes?.Length);
                // The extension is stored without its dot, so for FileExtention "pdf" the upload
                // is given ".pdf".
                string result = await FileService.UploadFile(AppManager.fileSerciceHelper.FileName, "." + AppManager.fileSerciceHelper.FileExtention, fileBytes, rel_path);

                Filedata["uploadResult"] = result;

                // The success payload looks like {"uploadResult":"<result>"}.
                DispatchPluginResult(new PluginResult(AppManager.FileBrowse_plugin.hdr.CallbackId, PluginResult.Status.OK, JsonConvert.SerializeObject(Filedata)));
                AppManager.fileSerciceHelper.clear();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.HandledStream] Exception ", ex);
                DispatchPluginResult(new PluginResult(AppManager.FileBrowse_plugin.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
            finally
            {
                fileBytes = null;
                rel_path = null;
            }
        }

        /// <summary>
        /// Deletes only when fileId is present, and relPath is then required, since a missing
        /// relPath makes ToString throw. Without fileId, OK is still dispatched and nothing is
        /// deleted. rel_path is reset after the try/catch on both paths.
        /// </summary>
        public async void DeleteFile(PluginRequest options)
        {
            try
            {
                JObject joData = JObject.Parse(options.data);
                if (joData.GetValue("fileId", StringComparison.OrdinalIgnoreCase) != null)
                {
                    rel_path = joData.GetValue("relPath", StringComparison.OrdinalIgnoreCase).ToString();
                    await FileService.DeleteFile(joData.GetValue("fileId", StringComparison.OrdinalIgnoreCase).ToString(), rel_path);
                }
                // Also reached when fileId is absent.
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.OK));
                AppManager.fileSerciceHelper.clear();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.DeleteFile]", ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
            rel_path = null;
        }


        /// <summary>
        /// Read Input Stream and return a BYTE array
        /// </summary>
        /// <param name="input">STREAM</param>
        /// <returns>BYTE ARRAY</returns>
        public static byte[] readStream(Stream input)
        {
            try
            {
                // Copies the stream in 16 KB chunks (16 * 1024 = 16384 bytes) until Read returns
                // 0. For example, a 40,000-byte stream could come in as reads of 16384, 16384 and
                // 7232 bytes, then 0, though Read may return less per call.
                byte[] buffer = new byte[16 * 1024];
                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    // The caller's stream is disposed here, but only on the success path; an
                    // exception skips this line.
                    input.Dispose();
                    return ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FilePlugin.readStream] Exception ", ex);
            }

            // Any read failure is logged, and null is returned to the caller.
            return null;

        }
    }
}
