/*
 * Acts as the WebView client for WKWebViewRenderer: it filters navigation through WhitelistHelper
 * and turns report PDF requests into native downloads that are then printed. Page starts, link
 * navigations and every resource request are checked against the whitelist, and blocked ones are
 * stopped or answered with an empty response. When a whitelisted request looks like a report, the
 * client downloads it with WebClient, using the session cookie and the renderer's user agent, into
 * a fixed file, then passes the file to IPrinterController. Several AppManager flags are shared
 * with the rest of the app: PrintResultTask is resolved with false on HTTP errors and on some page
 * finishes, and IsReportPageActive and IsSSRSReport decide which requests are treated as reports.
 * ShouldOverrideUrlLoading records CurrentUrl, and OnPageFinished compares it with the URL that
 * finished.
 */
using Android.Webkit;
using System;
using System.IO;
using System.Net;
using System.Text;
using Android.Graphics;
using Xamarin.Forms;
using lordaLix.Droid;
using lordaLix.RT;
using lordaLix.RT.Library.Utils;
using System.ComponentModel;
using System.Threading.Tasks;
using SWebView = Xamarin.Forms.WebView;
using WebView = Android.Webkit.WebView;
using lordaLix.Forms.Library.CustomControls;
using CancellationTokenSource = System.Threading.CancellationTokenSource;
using FileMode = System.IO.FileMode;
using Xamarin.Forms.Platform.Android;

namespace lordaLix.Droid.Library.Renderers
{
    /// <summary>
    /// The constructor requires a renderer and throws ArgumentNullException without one, so
    /// WebKitView can always read _renderer.Element.
    /// </summary>
    public class WKWebViewClient : Android.Webkit.WebViewClient
    {
        private WKWebViewRenderer _renderer;
        private WebNavigationEvent _lastEvent;
        
        /// <summary>
        /// Static, so it is resolved once, the first time the type is used. An IStoragePath
        /// implementation must already be registered with DependencyService by then.
        /// </summary>
        static string docFolder_CF = DependencyService.Get<IStoragePath>().InternalStorage;
        /// <summary>
        /// For example, an InternalStorage of "/data/app/files" gives "/data/app/files/Doc/Temp".
        /// Every report download is written to this folder.
        /// </summary>
        private static string libFolder_CF = System.IO.Path.Combine(docFolder_CF, "Doc", "Temp");

        VWWKWebview WebKitView
        {
            get { return _renderer.Element; }
        }

        /// <summary>
        /// Holds the last URL passed to ShouldOverrideUrlLoading, whether or not it was
        /// whitelisted, and stays empty until the first such call.
        /// </summary>
        string CurrentUrl = string.Empty;
        string URL = string.Empty;
        bool bReport_Result = false;
        /// <summary>
        /// Stays true from construction until the first OnPageFinished, so finishing the first page
        /// never resolves PrintResultTask.
        /// </summary>
        bool bLaunchReportStack = false;
        public WKWebViewClient(WKWebViewRenderer renderer)
        {
            try
            {
                bLaunchReportStack = true;
                if (renderer == null)
                    throw new ArgumentNullException("renderer");

                _renderer = renderer;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[Exception][VWWebKitNavigationDelegate][VWWebKitNavigationDelegate] :" + ex.Message);
                throw ex;
            }

        }        

        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }

        public override void OnLoadResource(WebView view, string url)
        {
            base.OnLoadResource(view, url);
        }
        /// <summary>
        /// A page that is not whitelisted is stopped, and the base handler is skipped for it.
        /// </summary>
        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            if (WhitelistHelper.IsWhitelistURL(url))
            {
                base.OnPageStarted(view, url, favicon);
            }
            else
            {
                view.StopLoading();
                AppManager.Timber.Log(LogSeverity.Info, "[WKWebViewClient][OnPageStarted] : URL not Whitelisted");
            }
        }
        /// <summary>
        /// Resolves PrintResultTask with false when a later page finishes at a URL different from
        /// the last override request and documents are not shown inline. The first finish after
        /// construction only clears bLaunchReportStack.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            try
            {
                if (WebKitView == null) return;

                var e = new WebNavigatedEventArgs(_lastEvent, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success);
                AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "] OnPageFinished" + url);

                if (!bLaunchReportStack && !CurrentUrl.Equals(url, StringComparison.OrdinalIgnoreCase) && AppManager.IsViewDocsInline == false)
                {
                    AppManager.PrintResultTask?.TrySetResult(false);
                    AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "] Calling RMReportSetCompleted");
                }
                else
                {
                    bLaunchReportStack = false;
                }
                
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[Exception][" + nameof(WKWebViewClient) + "] OnPageFinished :" + e.Message);
            }
        }

        public override void DoUpdateVisitedHistory(WebView view, string url, bool isReload)
        {
            base.DoUpdateVisitedHistory(view, url, isReload);
        }

        [Obsolete("deprecated")]
        public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
        }

        /// <summary>
        /// Fires for any resource, including sub-resources, so one failing image also resolves
        /// PrintResultTask with false. TrySetResult leaves a task that is already completed
        /// unchanged.
        /// </summary>
        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
            AppManager.PrintResultTask?.TrySetResult(false);
        }

        public override void OnReceivedLoginRequest(WebView view, string realm, string account, string args)
        {
            base.OnReceivedLoginRequest(view, realm, account, args);
        }

        /// <summary>
        /// Records CurrentUrl before the whitelist check. Returning true tells the WebView the
        /// request was handled, so a blocked navigation simply does not happen.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "][" + nameof(ShouldOverrideUrlLoading) + "] Current URL : " + view.Url);
            AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "][" + nameof(ShouldOverrideUrlLoading) + "] Redirect request : " + request.Url.ToString());

            CurrentUrl = request.Url.ToString();

            if (WhitelistHelper.IsWhitelistURL(request.Url.ToString()))
            {
                return base.ShouldOverrideUrlLoading(view, request);
            }
            else
            {
                view.StopLoading();
                AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "][" + nameof(ShouldOverrideUrlLoading) + "] : URL not Whitelisted");
                return true;
            }
        }

        /// <summary>
        /// Android calls this on a background thread for every resource. Blocked URLs and
        /// intercepted reports get an empty text/plain response, and null hands the request back to
        /// the WebView.
        /// </summary>
        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            try
            {

                AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "." + nameof(ShouldInterceptRequest) + "] request : " + request.Url.ToString());
                if (WhitelistHelper.IsWhitelistURL(request.Url.ToString()))
                {
                    // A "FileType" URL on the report page sets IsSSRSReport. The flag stays set
                    // until WebClient_DownloadFileCompleted clears it.
                    if (request.Url.ToString().Contains("FileType") && AppManager.GetAppManager().IsReportPageActive)
                    {
                        AppManager.IsSSRSReport = true;
                    }

                    // && binds tighter than ||, so this reads (".pdf" and report page active) or
                    // IsSSRSReport. While IsSSRSReport is set, every whitelisted request takes the
                    // download path.
                    if (request.Url.ToString().Contains(".pdf") && AppManager.GetAppManager().IsReportPageActive || AppManager.IsSSRSReport)
                    {

                        bReport_Result = true;
                        // Resetting the flag lets later .pdf requests load normally, unless
                        // IsSSRSReport is still set.
                        AppManager.GetAppManager().IsReportPageActive = false;

                        var html = string.Empty;

                        if (!Directory.Exists(libFolder_CF))
                        {
                            Directory.CreateDirectory(libFolder_CF);
                        }

                        WebClient client = new WebClient();
                        AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "." + nameof(ShouldInterceptRequest) + "] PDF Download Starts ");

                        client.DownloadFileCompleted += WebClient_DownloadFileCompleted;

                        // An empty session cookie throws the exception below. The catch at the end
                        // logs it and returns null, so the WebView loads the request itself.
                        if (!string.IsNullOrEmpty(ReportExecutor.responseCookies["ASP.NET_SessionId"].ToString()))
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "." + nameof(ShouldInterceptRequest) + "] Cookie ASP.NET_SessionId found");
                            client.Headers.Add(HttpRequestHeader.Cookie, ReportExecutor.responseCookies["ASP.NET_SessionId"].ToString());
                            client.Headers.Add("Accept-Encoding", "identity");
                            client.Headers.Add("Accept", "application/pdf");
                            client.Headers.Add("KeepAlive", "true");
                            client.Headers.Add("User-Agent", WKWebViewRenderer.userAgent);
                            // Clears the folder before each download, so the fixed file name only
                            // ever holds the latest report.
                            AppManager.StorageHelper.ClearFolder(libFolder_CF);
                            AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "." + nameof(ShouldInterceptRequest) + "] Download Starts");
                            // The task is not awaited, so this method returns immediately. The
                            // result arrives through DownloadFileCompleted, which was attached
                            // above.
                            client.DownloadFileTaskAsync(request.Url.ToString(), libFolder_CF + "/Unify_Report.pdf");
                        }
                        else
                        {
                            throw new Exception("Unable To Download Report! Missing Session Cookie!");
                        }
                        // The WebView receives an empty body in place of the PDF, which is
                        // downloaded natively instead.
                        return new WebResourceResponse("text/plain", "UTF-8", null);
                    }
                    else
                    {
                        return base.ShouldInterceptRequest(view, request);
                    }
                }
                else
                {
                    AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "." + nameof(ShouldInterceptRequest) + "] : URL not Whitelisted");
                    return new WebResourceResponse("text/plain", "UTF-8", null);
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Critical, "[" + nameof(WKWebViewClient) + "." + nameof(ShouldInterceptRequest) + "] : Exception ", ex);
            }
            return null;

        }

        /// <summary>
        /// Runs when the WebClient download ends. A failed or cancelled download is only logged. On
        /// success the file is printed on a thread-pool thread, and the finally block clears
        /// IsSSRSReport on every path, including the early return.
        /// </summary>
        private async void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            string localFileURL = string.Empty;
            try
            {
                // Path.Combine with a single argument returns it unchanged, so this is the same
                // path the download was written to.
                localFileURL = System.IO.Path.Combine(libFolder_CF + "/Unify_Report.pdf");

                if (e.Error != null || e.Cancelled)
                {
                    AppManager.Timber.Log(LogSeverity.Error, "[" + nameof(WKWebViewClient) + "." + nameof(WebClient_DownloadFileCompleted) + "] Download did not complete: " + (e.Error != null ? e.Error.Message : "Cancelled"));
                    return;
                }

                AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "." + nameof(WebClient_DownloadFileCompleted) + "] Download Completed. Path:" + localFileURL);
                AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "." + nameof(WebClient_DownloadFileCompleted) + "] Print Preview Starts");
                await Task.Run(() =>
                {
                    DependencyService.Get<IPrinterController>().PrintPDFFile(localFileURL);
                });
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Critical, "[" + nameof(WKWebViewClient) + "." + nameof(WebClient_DownloadFileCompleted) + "] Exception ", ex);
            }
            finally
            {
                // PrintPDFFile has read the flag by now; later requests are not reports.
                AppManager.IsSSRSReport = false;
            }

        }

        private WebResourceResponse GetFileFromLocal(string fileName)
        {
            var mimeType = "";
            if (fileName.EndsWith(".js"))
            {
                mimeType = "text/javascript";
            }
            else if (fileName.EndsWith(".woff"))
            {
                mimeType = "application/x-font-woff";
            }
            else if (fileName.EndsWith(".ttf"))
            {
                mimeType = "application/x-font-ttf";
            }
            else if (fileName.EndsWith(".json"))
            {
                mimeType = "application/json";
            }
            else if (fileName.EndsWith(".css"))
            {
                mimeType = "text/css";
            }
            else if (fileName.EndsWith(".png") || fileName.EndsWith(".jpg") || fileName.EndsWith(".jpeg") || fileName.EndsWith(".gif"))
            {
                var len = fileName.Length;
                var result = fileName.LastIndexOf(".");
                var pos = len - (len - result);
                mimeType = "image/" + fileName.Substring(pos + 1);
            }
            else if (fileName.EndsWith(".htm") || fileName.EndsWith(".html"))
            {
                mimeType = "text/html";
            }

            FileStream file = null;
            try
            {
                file = new System.IO.FileStream(@"" + fileName, FileMode.Open);
            }
            catch (FileNotFoundException e1)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[" + nameof(WKWebViewClient) + "." + nameof(GetFileFromLocal) + e1.Message);
                return null;
            }
            return new WebResourceResponse(mimeType, "UTF-8", file);
        }

        private string GetCurrentUrl()
        {
            return "";
        }

        private void GetPDF_Name(string sUrl)
        {
            try
            {
                AppManager.pdf_FileName = string.Empty;
                string[] sTabs = sUrl.Substring(sUrl.IndexOf("?") + 1).Split('&');
                foreach (string s in sTabs)
                {
                    if (s.EndsWith(".pdf"))
                    {
                        AppManager.pdf_FileName = s.Substring(s.IndexOf("=") + 1);
                        AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewClient) + "." + nameof(ShouldInterceptRequest) + "." + nameof(GetPDF_Name) + "] PDF FileName = " + AppManager.pdf_FileName);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[" + nameof(WKWebViewClient) + "." + nameof(ShouldInterceptRequest) + "." + nameof(GetPDF_Name) + "]" + e);
            }
        }
    }
}
