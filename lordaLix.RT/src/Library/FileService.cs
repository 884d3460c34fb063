using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using lordaLix.RT.Library.Utils;

namespace lordaLix.RT.Library
{
    /// <summary>
    /// Client of the server's file service, under the selected server's service URL:
    ///   POST   {service_url}/fileservice/files?relPath=..&amp;fileName=..&amp;extension=..  body: the file's bytes
    ///          (application/octet-stream); reply {"FileId":"...","Name":"..."}
    ///   GET    {service_url}/fileservice/files?relPath=..&amp;fileId=..  reply: the file's bytes
    ///   DELETE {service_url}/fileservice/files?relPath=..&amp;fileId=..  reply ignored
    /// Every call sends Authorization ({TokenType} {Accesstoken}) and X-Correlation-ID; a failed
    /// call reaches the caller as a WebException.
    /// </summary>
    public static class FileService
    {
        private const string FILE_SERVICE_PATH = "/fileservice/files";

        /// <summary>
        /// Uploads a file into the server folder relPath and returns the reply (the new FileId
        /// and Name).
        /// </summary>
        public static async Task<string> UploadFile(string fileName, string extension, byte[] fileData, string relPath)
        {
            try
            {
                var request = CreateRequest("POST", "relPath=" + Uri.EscapeDataString(relPath ?? "") + "&fileName=" + Uri.EscapeDataString(fileName ?? "") + "&extension=" + Uri.EscapeDataString(extension ?? ""));
                request.Accept = "application/json";
                request.ContentType = "application/octet-stream";
                byte[] buffer = fileData ?? new byte[0];
                request.ContentLength = buffer.Length;
                using (var requestStream = await request.GetRequestStreamAsync())
                {
                    await requestStream.WriteAsync(buffer, 0, buffer.Length);
                }
                string response = await HttpHelper.GetJsonResponseAsync(request);
                AppManager.Timber?.Log(LogSeverity.DEBUG, "[FileService.UploadFile] " + fileName + " Response " + response);
                return response;
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[FileService.UploadFile] Exception ", ex);
                throw ex;
            }
        }

        public static async Task DeleteFile(string fileId, string relPath)
        {
            try
            {
                var request = CreateRequest("DELETE", FileQuery(relPath, fileId));
                await HttpHelper.GetJsonResponseAsync(request);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[FileService.DeleteFile] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Downloads a file into memory; the stream is positioned at its start.
        /// </summary>
        public static async Task<Stream> DownloadFile(string relPath, string fileId)
        {
            try
            {
                var request = CreateRequest("GET", FileQuery(relPath, fileId));
                byte[] content = await HttpHelper.GetBytesResponseAsync(request);
                return new MemoryStream(content);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[FileService.DownloadFile] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Downloads a file into localFolder (created when missing) under the name fileId and
        /// returns the full local path.
        /// </summary>
        public static async Task<string> FileToLocalDownloads(string localFolder, string relPath, string fileId)
        {
            try
            {
                var request = CreateRequest("GET", FileQuery(relPath, fileId));
                byte[] content = await HttpHelper.GetBytesResponseAsync(request);
                return WriteLocalFile(localFolder, fileId, content);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[FileService.FileToLocalDownloads] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Saves content given by the page (Base64, or plain text when it is not Base64) into
        /// localFolder under the name fileId and returns the full local path.
        /// </summary>
        public static Task<string> ContentToLocalDownloads(string localFolder, string content, string fileId)
        {
            try
            {
                return Task.FromResult(WriteLocalFile(localFolder, fileId, ContentBytes(content)));
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[FileService.ContentToLocalDownloads] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The same for a file that is handed to another app (share prompt).
        /// </summary>
        public static Task<string> ContentToLocalDownloads_External(string localFolder, string content, string fileId)
        {
            return ContentToLocalDownloads(localFolder, content, fileId);
        }

        public static byte[] FileToByteArray(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[FileService.FileToByteArray] Exception ", ex);
                throw ex;
            }
        }

        private static string FileQuery(string relPath, string fileId)
        {
            return "relPath=" + Uri.EscapeDataString(relPath ?? "") + "&fileId=" + Uri.EscapeDataString(fileId ?? "");
        }

        private static HttpWebRequest CreateRequest(string method, string query)
        {
            string serviceUrl = AppManager.SelectedServer?.service_url;
            if (string.IsNullOrEmpty(serviceUrl))
            {
                throw new Exception("No Server Selected");
            }
            var request = WebRequest.Create(new Uri(serviceUrl.TrimEnd('/') + FILE_SERVICE_PATH + "?" + query)) as HttpWebRequest;
            request.Method = method;
            Context ctx = AppManager.GetAppManager()?.GetUserContext();
            if (ctx != null && !string.IsNullOrEmpty(ctx.Accesstoken))
            {
                request.Headers.Add("Authorization", $"{ctx.TokenType} {ctx.Accesstoken}");
            }
            request.Headers.Add("X-Correlation-ID", AppManager.GetXCorrelationID());
            return request;
        }

        private static byte[] ContentBytes(string content)
        {
            try
            {
                return Convert.FromBase64String(content ?? "");
            }
            catch (FormatException)
            {
                return System.Text.Encoding.UTF8.GetBytes(content ?? "");
            }
        }

        private static string WriteLocalFile(string localFolder, string fileId, byte[] content)
        {
            Directory.CreateDirectory(localFolder);
            string fullPath = Path.Combine(localFolder, fileId);
            File.WriteAllBytes(fullPath, content);
            return fullPath;
        }
    }
}
