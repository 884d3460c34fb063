/*
 * Handles downloads started in an Android WebView by fetching report PDFs itself and sending them
 * to printing. OnDownloadStart picks a file name, from query parameters for the two
 * WriteFileStream report pages or else from the first URL path segment containing ".pdf". Only
 * while the app manager's IsReportPageActive flag is set, it clears that flag, prepares a Doc/Temp
 * folder under external private storage and downloads the URL there with WebClient, sending the
 * ASP.NET session cookie held by ReportExecutor. When the download completes,
 * WebClient_DownloadFileCompleted rebuilds the local path from pdf_FileName and passes it to
 * IPrinterController off the UI thread. The name is shared between these steps, so the completion
 * handler uses whichever name was set last.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.Webkit;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using Xamarin.Forms;
using static lordaLix.RT.AppManager;

namespace lordaLix.Droid.Library.Renderers
{
    /// <summary>
    /// Download Manager to handle pdf files.
    /// </summary>
    public class VWDownloadListener : Java.Lang.Object, IDownloadListener
    {
        #region public/private variables

        /// <summary>
        /// Resolved once, on first use of the class, from the IStoragePath dependency service;
        /// downloads go to that folder's Doc/Temp subfolder.
        /// </summary>
        private static string docFolder_CF = DependencyService.Get<IStoragePath>().ExternalPrivateStorage();
        private static string libFolder_CF = Path.Combine(docFolder_CF, "Doc", "Temp");
        #endregion

        #region OverrideMethods

        public void Dispose()
        {
        }

        //Invoked when a file download is invoked on a web view (from the VWWebKitViewRenderer if statement)
        public async void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            // This is an async void callback, so exceptions are logged below rather than passed
            // to any caller.
            try
            {
                AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewRenderer] [VWDownloadListener] [OnDownloadStart] started ");

                AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewRenderer] [VWDownloadListener] [OnDownloadStart] contentDisposition " + contentDisposition);
                AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewRenderer] [VWDownloadListener] [OnDownloadStart] contentLength " + contentLength);

                #region SSRS
                //to display name of report when file is downloaded
                if ((url.ToString().Contains("dw_jsp_WriteFileStream.aspx")) || (url.ToString().Contains("WriteFileStream.aspx")))
                {
                    GetPDF_Name(url);
                }
                else
                {
                    foreach (var name in url.ToString().Split(@"/"))
                    {
                        if (name.Contains(".pdf"))
                        {
                            pdf_FileName = name;
                            break;
                        }
                    }
                }

                // Both branches require IsReportPageActive and clear it first, so one activation
                // of the report page starts at most one download; URLs containing ".pdf" take this
                // branch, any other URL gets the same handling below.
                if (url.Contains(".pdf") && GetAppManager().IsReportPageActive)
                    {
                    GetAppManager().IsReportPageActive = false;

                    // The folder is created before it is cleared and written to, so the download
                    // target exists.
                    if (!Directory.Exists(libFolder_CF))
                    {
                        Directory.CreateDirectory(libFolder_CF);
                    }

                    var webClient = new WebClient();

                        AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewClient.ShouldInterceptRequest] PDF Download Starts ");

                        // The completion handler is attached before the download starts, so it
                        // also runs for a failed or cancelled download, which it logs.
                        webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;

                        // The download runs only when the ASP.NET_SessionId entry of
                        // ReportExecutor.responseCookies has non-empty text, and that text is sent
                        // as the Cookie header.
                        if (!string.IsNullOrEmpty(ReportExecutor.responseCookies["ASP.NET_SessionId"].ToString()))
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewRenderer] [VWDownloadListener] Cookie ASP.NET_SessionId set");
                            webClient.Headers.Add(HttpRequestHeader.Cookie, ReportExecutor.responseCookies["ASP.NET_SessionId"].ToString());
                            // Identity encoding asks the server for uncompressed bytes, so the
                            // file is saved as the PDF itself.
                            webClient.Headers.Add("Accept-Encoding", "identity");
                            webClient.Headers.Add("Accept", "application/pdf");
                            webClient.Headers.Add("KeepAlive", "true");
                            webClient.Headers.Add("User-Agent", WKWebViewRenderer.userAgent);
                            StorageHelper.ClearFolder(libFolder_CF);
                            AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewRenderer] [VWDownloadListener] Download Starts");
                            // DW_Report.pdf is used when no name was found; the completion handler
                            // applies the same rule to find the file.
                            if (!string.IsNullOrEmpty(pdf_FileName))
                            {
                                await webClient.DownloadFileTaskAsync(url, libFolder_CF + "/" + pdf_FileName);
                            }
                            else
                            {
                                await webClient.DownloadFileTaskAsync(url, libFolder_CF + "/DW_Report.pdf");
                            }
                        }
                    

                }
                else if (GetAppManager().IsReportPageActive)
                {
                    GetAppManager().IsReportPageActive = false;

                    if (!Directory.Exists(libFolder_CF))
                    {
                        Directory.CreateDirectory(libFolder_CF);
                    }

                    var webClient = new WebClient();

                    AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewClient.ShouldInterceptRequest] PDF Download Starts ");

                    webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;

                    if (!string.IsNullOrEmpty(ReportExecutor.responseCookies["ASP.NET_SessionId"].ToString()))
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewRenderer] [VWDownloadListener] Cookie ASP.NET_SessionId set");
                        webClient.Headers.Add(HttpRequestHeader.Cookie, ReportExecutor.responseCookies["ASP.NET_SessionId"].ToString());
                        // Same headers and download steps as the ".pdf" branch above.
                        webClient.Headers.Add("Accept-Encoding", "identity");
                        webClient.Headers.Add("Accept", "application/pdf");
                        webClient.Headers.Add("KeepAlive", "true");
                        webClient.Headers.Add("User-Agent", WKWebViewRenderer.userAgent);
                        StorageHelper.ClearFolder(libFolder_CF);
                        AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewRenderer] [VWDownloadListener] Download Starts");
                        if (!string.IsNullOrEmpty(pdf_FileName))
                        {
                            await webClient.DownloadFileTaskAsync(url, libFolder_CF + "/" + pdf_FileName);
                        }
                        else
                        {
                            await webClient.DownloadFileTaskAsync(url, libFolder_CF + "/DW_Report.pdf");
                        }
                    }
                    

                }
                #endregion

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[WKWebViewRenderer] [VWDownloadListener] Exception ", ex);
            }
        }

        //Invoked once the pdf has been custom downloaded into the fileStorage using the WebClient
        private async void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewRenderer] [VWDownloadListener] WebClient_DownloadFileCompleted Starts");
                // Builds the path from pdf_FileName, or the fallback name when it is empty.
                var localFileURL = Path.Combine(libFolder_CF + "/" + (string.IsNullOrEmpty(pdf_FileName) ? "DW_Report.pdf" : pdf_FileName));

                // A failed or cancelled download stops here, so nothing is printed.
                if (e.Error != null || e.Cancelled)
                {
                    AppManager.Timber.Log(LogSeverity.Error, "[VWDownloadListener.WebClient_DownloadFileCompleted] Download did not complete: " + (e.Error != null ? e.Error.Message : "Cancelled"));
                    return;
                }
                // Printing runs off the UI thread.
                await Task.Run(() =>
                {
                    DependencyService.Get<IPrinterController>().PrintPDFFile(localFileURL);

                });

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[VWDownloadListener.WebClient_DownloadFileCompleted] Exception ", ex);
            }
        }

        //For SSRS special reports, this method retrieves the file name embedded into the URL
        void GetPDF_Name(string sUrl)
        {
            try
            {
                // Starts empty, so a URL without a .pdf parameter leads to the DW_Report.pdf
                // fallback.
                pdf_FileName = string.Empty;
                // Takes the text after the first "?" (the whole URL if there is none, since
                // IndexOf returns -1) and splits it on "&"; e.g.
                // "...WriteFileStream.aspx?id=7&file=reports/Sales.pdf" gives
                // "file=reports/Sales.pdf", the value after "=" is "reports/Sales.pdf", and
                // GetFileName yields "Sales.pdf".
                foreach (string item in sUrl.Substring(sUrl.IndexOf("?") + 1).Split('&'))
                {
                    if (item.EndsWith(".pdf"))
                    {
                        pdf_FileName = Path.GetFileName(item.Substring(item.IndexOf("=") + 1));
                        AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewClient.OnDownloadStart.GetPDF_Name] PDF FileName = " + pdf_FileName);
                        break;
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewClient.OnDownloadStart.GetPDF_Name] " + ex.ToString());
            }
        }
        #endregion
    }
}
