/*
 * Sends a prepared HttpWebRequest and reads its whole response body, as text or as bytes. The
 * caller builds the request, and these methods only await the response and read its stream,
 * disposing the response, stream and reader or buffer when done. A WebException is logged with the
 * request's method and address and then rethrown unchanged, while any other exception passes
 * through without a log entry.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace lordaLix.RT.Library.Utils
{
    /// <summary>
    /// Sends a prepared HttpWebRequest and returns the response body as text. A failed call
    /// (connection error or a non-success status) reaches the caller as the WebException.
    /// </summary>
    public static class HttpHelper
    {
        public static async Task<string> GetJsonResponseAsync(HttpWebRequest request)
        {
            try
            {
                // AppManager.ClientTimeOutInMS is copied onto the request only when it is
                // positive, and only by this text call; zero or less keeps the request's own
                // Timeout.
                if (AppManager.ClientTimeOutInMS > 0)
                {
                    request.Timeout = AppManager.ClientTimeOutInMS;
                }
                using (var response = (HttpWebResponse)await request.GetResponseAsync())
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch (WebException wex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[HttpHelper.GetJsonResponseAsync] " + request?.Method + " " + request?.RequestUri + " WebException " + wex.Message);
                // The bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Same call for a binary body (file downloads).
        /// </summary>
        public static async Task<byte[]> GetBytesResponseAsync(HttpWebRequest request)
        {
            try
            {
                using (var response = (HttpWebResponse)await request.GetResponseAsync())
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    // The body is copied into memory before the response is disposed, so the
                    // returned array does not depend on the stream.
                    await stream.CopyToAsync(memory);
                    return memory.ToArray();
                }
            }
            catch (WebException wex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[HttpHelper.GetBytesResponseAsync] " + request?.Method + " " + request?.RequestUri + " WebException " + wex.Message);
                throw;
            }
        }
    }
}
