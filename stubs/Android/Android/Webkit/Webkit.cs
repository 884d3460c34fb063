// Stand-in for Mono.Android: Android.Webkit (WebView, its clients and settings, cookies, MIME types).
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;

namespace Android.Webkit
{
    /// <summary>
    /// A web view. The stand-in has no browser engine: it records the URLs and HTML it is asked to load and the scripts
    /// it is asked to run, and holds the objects added with AddJavascriptInterface, so that a page script can be played
    /// against them.
    /// </summary>
    public class WebView : Android.Widget.FrameLayout
    {
        readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new Dictionary<string, Java.Lang.Object>();
        readonly List<string> scripts = new List<string>();

        public WebView(Context context)
            : base(context)
        {
        }

        public virtual WebSettings Settings { get; } = new WebViewSettings();
        public virtual string Url { get; private set; }
        public string Data { get; private set; }
        public string BaseUrl { get; private set; }
        public WebViewClient WebViewClient { get; private set; }
        public WebChromeClient WebChromeClient { get; private set; }
        public IDownloadListener DownloadListener { get; private set; }
        public bool NetworkAvailable { get; private set; } = true;
        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => javascriptInterfaces;
        public IReadOnlyList<string> Scripts => scripts;

        /// <summary>The package of the device's WebView provider (the system web view), or null when it has none.</summary>
        public static Android.Content.PM.PackageInfo CurrentWebViewPackage
        {
            get
            {
                try
                {
                    // Looks up one fixed package name, so a device whose web view comes from
                    // another provider package gets null here, unlike Android, which returns
                    // whichever package currently provides the WebView.
                    return Android.App.Application.Context?.PackageManager?.GetPackageInfo("com.google.android.webview", 0);
                }
                catch (Android.Content.PM.PackageManager.NameNotFoundException)
                {
                    return null;
                }
            }
        }

        public static bool WebContentsDebuggingEnabled { get; private set; }

        public static void SetWebContentsDebuggingEnabled(bool enabled) => WebContentsDebuggingEnabled = enabled;

        public virtual void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public virtual void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;
        public virtual void SetDownloadListener(IDownloadListener listener) => DownloadListener = listener;
        public virtual void SetNetworkAvailable(bool networkUp) => NetworkAvailable = networkUp;

        public virtual void AddJavascriptInterface(Java.Lang.Object @object, string name) => javascriptInterfaces[name] = @object;
        public virtual void RemoveJavascriptInterface(string name) => javascriptInterfaces.Remove(name);

        /// <summary>Raised with each script the app runs in a page (the host shows them).</summary>
        public static event EventHandler<string> Evaluated;

        /// <summary>True while the page of the last load is shown: false when the client stopped its load (StopLoading
        /// from OnPageStarted), answered its request with an empty response, or its file is missing (a blank page).</summary>
        public bool Loaded { get; private set; }

        /// <summary>Records the URL and reports the page start and finish to the client; an http(s) or file page's request
        /// is first offered to the client (ShouldInterceptRequest), as Android does. An http(s) page that the client does
        /// not intercept is requested from its server (with the app's cookies), as the browser would, and a file page is
        /// read from its file; there is no engine to run what it returns. A javascript: URL is a script; a null URL is
        /// ignored, as Android's web view does.</summary>
        public virtual void LoadUrl(string url)
        {
            if (url == null)
                return;
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                EvaluateJavascript(url.Substring("javascript:".Length), null);
                return;
            }
            Url = url;
            Data = null;
            Loaded = false;
            stopped = false;
            // OnPageStarted, ShouldInterceptRequest and OnPageFinished all run synchronously on
            // the calling thread before LoadUrl returns, unlike Android, which posts the page
            // callbacks later and calls ShouldInterceptRequest on a background thread.
            WebViewClient?.OnPageStarted(this, url, null);
            bool http = url.StartsWith("http", StringComparison.OrdinalIgnoreCase);
            bool file = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase);
            WebResourceResponse response = !stopped && (http || file) ? WebViewClient?.ShouldInterceptRequest(this, new PageRequest(url)) : null;
            if (response != null)
                Loaded = response.Data != null;
            else if (file)
                Loaded = !stopped && Uri.TryCreate(url, UriKind.Absolute, out Uri page) && File.Exists(page.LocalPath);
            else if (!stopped)
            {
                if (http)
                    System.Threading.Tasks.Task.Run(() => Request(url));
                Loaded = true;
            }
            WebViewClient?.OnPageFinished(this, url);
        }

        /// <summary>
        /// Reset at the start of each load and read only inside LoadUrl and LoadDataWithBaseURL, so
        /// StopLoading has an effect only when it is called from the client's OnPageStarted;
        /// Android can also halt a load that is still running later.
        /// </summary>
        bool stopped;

        /// <summary>The request of a page the view loads (its main frame).</summary>
        sealed class PageRequest : IWebResourceRequest
        {
            public PageRequest(string url) => Url = Android.Net.Uri.Parse(url);
            public Android.Net.Uri Url { get; }
            public string Method => "GET";
            public bool IsForMainFrame => true;
            public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
        }

        static async System.Threading.Tasks.Task Request(string url)
        {
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
                    string cookie = CookieManager.Instance.GetCookie(url);
                    if (cookie != null)
                        request.Headers.Add("Cookie", cookie);
                    var response = await client.SendAsync(request);
                    Android.Util.Log.Info("chromium", "GET " + url + " -> " + (int)response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Warn("chromium", "GET " + url + " failed: " + ex.Message);
            }
        }

        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            BaseUrl = baseUrl;
            Data = data;
            Url = baseUrl ?? "about:blank";
            stopped = false;
            WebViewClient?.OnPageStarted(this, Url, null);
            Loaded = !stopped;
            WebViewClient?.OnPageFinished(this, Url);
        }

        /// <summary>Records the script; there is no engine to run it, so the callback receives null.</summary>
        public virtual void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            scripts.Add(script);
            Evaluated?.Invoke(this, script);
            resultCallback?.OnReceiveValue(null);
        }

        /// <summary>Stops the load under way (the client's refusal from OnPageStarted): its page is not shown.</summary>
        public virtual void StopLoading() => stopped = true;
        /// <summary>
        /// ClearCache, ClearHistory, ClearView, PauseTimers and ResumeTimers do nothing in this
        /// stub, unlike Android.
        /// </summary>
        public virtual void ClearCache(bool includeDiskFiles) { }
        public virtual void ClearHistory() { }
        public virtual void ClearView() { }
        public virtual void PauseTimers() { }
        public virtual void ResumeTimers() { }
        /// <summary>
        /// Reloads Url, so after LoadDataWithBaseURL it loads the base URL (or about:blank) instead
        /// of the data that was shown, unlike Android, which redisplays that data.
        /// </summary>
        public virtual void Reload() => LoadUrl(Url);
        /// <summary>
        /// No history is kept, so CanGoBack is always false and GoBack does nothing, unlike Android
        /// once more than one page has loaded.
        /// </summary>
        public virtual bool CanGoBack() => false;
        public virtual void GoBack() { }

        /// <summary>Prints the loaded page's text (there is no engine to lay out its HTML) as a PDF.</summary>
        public virtual Android.Print.PrintDocumentAdapter CreatePrintDocumentAdapter(string documentName) => new TextPrintAdapter(documentName, Data ?? Url ?? string.Empty);

        /// <summary>Writes a page's text, without its tags, on A4 pages of a PDF (SkiaSharp's PDF document).</summary>
        sealed class TextPrintAdapter : Android.Print.PrintDocumentAdapter
        {
            const int LinesPerPage = 60;
            readonly string name;
            readonly List<string> lines = new List<string>();

            public TextPrintAdapter(string name, string html)
            {
                this.name = name;
                string text = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html, "<(br|/p|/div|/tr|/h[1-6])[^>]*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
                text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty);
                foreach (string line in text.Split('\n'))
                    for (string rest = line.TrimEnd(); ; rest = rest.Substring(90))
                    {
                        lines.Add(rest.Length > 90 ? rest.Substring(0, 90) : rest);
                        if (rest.Length <= 90)
                            break;
                    }
            }

            int Pages => Math.Max(1, (lines.Count + LinesPerPage - 1) / LinesPerPage);

            public override void OnLayout(Android.Print.PrintAttributes oldAttributes, Android.Print.PrintAttributes newAttributes, Android.OS.CancellationSignal cancellationSignal, LayoutResultCallback callback, Android.OS.Bundle extras)
                => callback.OnLayoutFinished(new Android.Print.PrintDocumentInfo.Builder(name).SetContentType(Android.Print.PrintContentType.Document).SetPageCount(Pages).Build(), true);

            /// <summary>
            /// Ignores the requested page ranges and the cancellation signal, writes every page and
            /// reports all pages as written, unlike Android's adapter, which writes only the pages
            /// asked for.
            /// </summary>
            public override void OnWrite(Android.Print.PageRange[] pages, Android.OS.ParcelFileDescriptor destination, Android.OS.CancellationSignal cancellationSignal, WriteResultCallback callback)
            {
                using (var file = System.IO.File.Create(destination.FileDescriptor.Path))
                using (var pdf = SkiaSharp.SKDocument.CreatePdf(file))
                using (var font = new SkiaSharp.SKFont(SkiaSharp.SKTypeface.Default, 10))
                using (var paint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColors.Black, IsAntialias = true })
                {
                    for (int page = 0; page < Pages; page++)
                    {
                        SkiaSharp.SKCanvas canvas = pdf.BeginPage(595, 842);
                        for (int i = 0; i < LinesPerPage && page * LinesPerPage + i < lines.Count; i++)
                            canvas.DrawText(lines[page * LinesPerPage + i], 40, 50 + i * 12.5f, font, paint);
                        pdf.EndPage();
                    }
                    pdf.Close();
                }
                callback.OnWriteFinished(new[] { Android.Print.PageRange.AllPages });
            }
        }

        sealed class WebViewSettings : WebSettings
        {
        }
    }

    public abstract class WebSettings : Java.Lang.Object
    {
        public bool AllowContentAccess { get; set; } = true;
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool SaveFormData { get; set; } = true;
        public bool SavePassword { get; set; }
        public bool UseWideViewPort { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Mobile Safari/537.36";
        public LayoutAlgorithm CurrentLayoutAlgorithm { get; private set; }
        public PluginState CurrentPluginState { get; private set; }
        public bool SupportZoom { get; private set; } = true;

        public virtual void SetLayoutAlgorithm(LayoutAlgorithm l) => CurrentLayoutAlgorithm = l;
        public virtual void SetPluginState(PluginState state) => CurrentPluginState = state;
        public virtual void SetRenderPriority(RenderPriority priority) { }
        public virtual void SetSupportZoom(bool support) => SupportZoom = support;

        public sealed class LayoutAlgorithm : Java.Lang.Object
        {
            public static LayoutAlgorithm Normal { get; } = new LayoutAlgorithm();
        }

        public sealed class PluginState : Java.Lang.Object
        {
            public static PluginState Off { get; } = new PluginState();
            public static PluginState On { get; } = new PluginState();
            public static PluginState OnDemand { get; } = new PluginState();
        }

        public sealed class RenderPriority : Java.Lang.Object
        {
            public static RenderPriority High { get; } = new RenderPriority();
            public static RenderPriority Low { get; } = new RenderPriority();
            public static RenderPriority Normal { get; } = new RenderPriority();
        }
    }

    public enum ClientError
    {
        Authentication = -4,
        BadUrl = -12,
        Connect = -6,
        FailedSslHandshake = -11,
        File = -13,
        FileNotFound = -14,
        HostLookup = -2,
        Io = -7,
        Timeout = -8,
        TooManyRequests = -15,
        Unknown = -1,
        UnsupportedScheme = -10,
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        string Method { get; }
        bool IsForMainFrame { get; }
        IDictionary<string, string> RequestHeaders { get; }
    }

    public abstract class WebResourceError : Java.Lang.Object
    {
        public abstract ClientError ErrorCode { get; }
        public abstract string Description { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data)
        {
            MimeType = mimeType;
            Encoding = encoding;
            Data = data;
        }

        public string MimeType { get; set; }
        public string Encoding { get; set; }
        public Stream Data { get; set; }
        public int StatusCode { get; set; } = 200;
        public string ReasonPhrase { get; set; } = "OK";
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url?.ToString());
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => ShouldInterceptRequest(view, request.Url?.ToString());
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnLoadResource(WebView view, string url) { }
        public virtual void DoUpdateVisitedHistory(WebView view, string url, bool isReload) { }
        public virtual void OnReceivedError(WebView view, [Android.Runtime.GeneratedEnum] ClientError errorCode, string description, string failingUrl) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse) { }
        public virtual void OnReceivedLoginRequest(WebView view, string realm, string account, string args) { }
    }

    public class JsResult : Java.Lang.Object
    {
        public bool? Confirmed { get; private set; }

        public virtual void Confirm() => Confirmed = true;
        public virtual void Cancel() => Confirmed = false;
    }

    public class JsPromptResult : JsResult
    {
        public string Result { get; private set; }

        public virtual void Confirm(string result)
        {
            Result = result;
            Confirm();
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;
        public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) => false;
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    /// <summary>The app's cookie store, keyed by host.</summary>
    public class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, Dictionary<string, (string Value, bool Session)>> cookies = new Dictionary<string, Dictionary<string, (string, bool)>>();

        public static CookieManager Instance { get; } = new CookieManager();

        public bool AcceptCookie { get; private set; } = true;

        static string HostOf(string url)
        {
            return System.Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.Host : url;
        }

        public virtual void SetAcceptCookie(bool accept) => AcceptCookie = accept;

        /// <summary>Sets one "name=value; attributes" cookie for the URL's host; a cookie without Expires/Max-Age is a session cookie.</summary>
        public virtual void SetCookie(string url, string value)
        {
            if (!AcceptCookie || string.IsNullOrEmpty(value))
                return;
            string[] parts = value.Split(';');
            int eq = parts[0].IndexOf('=');
            if (eq <= 0)
                return;
            bool session = true;
            for (int i = 1; i < parts.Length; i++)
            {
                string attr = parts[i].Trim().ToLowerInvariant();
                if (attr.StartsWith("expires=") || attr.StartsWith("max-age="))
                    session = false;
            }
            lock (cookies)
            {
                string host = HostOf(url);
                if (!cookies.TryGetValue(host, out var jar))
                    cookies[host] = jar = new Dictionary<string, (string, bool)>();
                // Cookies are keyed only by host and name, and their Domain, Path, Secure and
                // expiry attributes are dropped. GetCookie therefore returns a cookie for every
                // path of its host, and an expired cookie is never removed (RemoveExpiredCookie
                // does nothing), unlike Android.
                jar[parts[0].Substring(0, eq).Trim()] = (parts[0].Substring(eq + 1).Trim(), session);
            }
        }

        public virtual string GetCookie(string url)
        {
            lock (cookies)
            {
                if (!cookies.TryGetValue(HostOf(url), out var jar) || jar.Count == 0)
                    return null;
                var list = new List<string>();
                foreach (var pair in jar)
                    list.Add(pair.Key + "=" + pair.Value.Value);
                return string.Join("; ", list);
            }
        }

        public virtual void RemoveAllCookie()
        {
            lock (cookies)
                cookies.Clear();
        }

        public virtual void RemoveSessionCookie()
        {
            lock (cookies)
                foreach (var jar in cookies.Values)
                    foreach (string name in new List<string>(jar.Keys))
                        if (jar[name].Session)
                            jar.Remove(name);
        }

        public virtual void RemoveExpiredCookie()
        {
        }

        /// <summary>
        /// The store lives only in memory and Flush writes nothing, so cookies do not outlast the
        /// process as they do on Android.
        /// </summary>
        public virtual void Flush()
        {
        }
    }

    public sealed class CookieSyncManager : Java.Lang.Object
    {
        static CookieSyncManager instance;

        public static CookieSyncManager CreateInstance(Context context) => instance ??= new CookieSyncManager();

        public void Sync() { }
        public void StartSync() { }
        public void StopSync() { }
    }

    /// <summary>MIME types by file extension (the common ones).</summary>
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["pdf"] = "application/pdf", ["zip"] = "application/zip", ["json"] = "application/json", ["xml"] = "text/xml",
            ["txt"] = "text/plain", ["csv"] = "text/comma-separated-values", ["html"] = "text/html", ["htm"] = "text/html",
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["ppt"] = "application/vnd.ms-powerpoint", ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
            ["mp4"] = "video/mp4", ["mp3"] = "audio/mpeg", ["apk"] = "application/vnd.android.package-archive",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public virtual string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension, out string t) ? t : null;

        public virtual string GetExtensionFromMimeType(string mimeType)
        {
            foreach (var pair in types)
                if (string.Equals(pair.Value, mimeType, StringComparison.OrdinalIgnoreCase))
                    return pair.Key;
            return null;
        }
    }
}
