/*
 * Hosts a WebView inside a Xamarin.Forms VWWKWebview, with WKWebViewClient handling whitelisting
 * and report downloads. The native layout, the clients, the settings and a download listener are
 * set up once, the first time an element arrives with no Control. The WebView's default user agent
 * is stored in the static userAgent so the client's report downloads send the same value. Before
 * each navigation to Source, the element's cookies are copied into Android's CookieManager so the
 * first request already carries them. GetNSEscapedUrl percent-encodes the file-name part of a URL.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using lordaLix.Droid;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.VWWKWebview), typeof(lordaLix.Droid.Library.Renderers.WKWebViewRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    /// <summary>
    /// Renders VWWKWebview as a LinearLayout that wraps the WebView from the inflated layout.
    /// </summary>
    public class WKWebViewRenderer : ViewRenderer<VWWKWebview, LinearLayout>
    {
        public Android.Webkit.WebView webView;
        WKWebViewClient CallBackClient;
        VWWebChromeClient ChromeClient;
        /// <summary>
        /// Static, so it holds the value from the most recent renderer that built a control, and it
        /// is empty before the first one. WKWebViewClient reads it for the download's User-Agent
        /// header.
        /// </summary>
        public static string userAgent = string.Empty;
        /// <summary>
        /// Used only as loop variables while copying cookies, and they keep the last cookie copied.
        /// </summary>
        string cookieValue = string.Empty;
        string cookieDomain = string.Empty;
        string cookieName = string.Empty;
        public WKWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<VWWKWebview> e)
        {
            try
            {

                AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewRenderer) + "][" + nameof(OnElementPropertyChanged) + "] started ");
                base.OnElementChanged(e);

                if (Control == null)
                {
                    //Inflate The Webview Native layout
                    var nativeLayout = (LinearLayout)LayoutInflater.From(Xamarin.Essentials.Platform.CurrentActivity).Inflate(Resource.Layout.XamarinWebViewLayout, null);

                    //Find the webview
                    if (webView == null)
                    {
                        //Find the webview
                        webView = nativeLayout.FindViewById<Android.Webkit.WebView>(Resource.Id.appView);

                        //Create a client
                        CallBackClient = new WKWebViewClient(this);
                        // The chrome client wraps the same WebView that WKWebViewClient serves.
                        ChromeClient = new VWWebChromeClient(webView);
                        webView.SetWebViewClient(CallBackClient);

                        if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                        {
                            
                            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(AppManager.GetAppManager().GetDebugOption());
                        }
                    }

                    //Webview properties

                    webView.Settings.LoadWithOverviewMode = true;
                    // Wide viewport together with overview mode fits pages to the screen width,
                    // and built-in zoom controls allow pinch zoom.
                    webView.Settings.UseWideViewPort = true;
                    webView.Settings.BuiltInZoomControls = true;
                    webView.Settings.JavaScriptEnabled = true;
                    webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                    webView.Settings.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.Normal);
                    webView.Settings.SaveFormData = false;
                    webView.Settings.SavePassword = false;
                    webView.Settings.AllowContentAccess = true;
                    webView.Settings.AllowFileAccess = true;
                    webView.Settings.AllowFileAccessFromFileURLs = false;
                    webView.Settings.AllowUniversalAccessFromFileURLs = false;
                    webView.Settings.DomStorageEnabled = true;
                    webView.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
                    webView.Settings.SetPluginState(WebSettings.PluginState.OnDemand);                  

                    AppManager.Timber.Log(LogSeverity.Info, "[" + nameof(WKWebViewRenderer) + "][" + nameof(OnElementPropertyChanged) + "] VWDownloadListener started ");
                    // Downloads started by the page go to VWDownloadListener. Report PDFs are
                    // handled separately in WKWebViewClient.ShouldInterceptRequest.
                    webView.SetDownloadListener(new VWDownloadListener());
                    // Read after the settings are applied but before any change to the agent, so
                    // this is the WebView's default string.
                    userAgent = webView.Settings.UserAgentString;
                    //Tell Xamarin that this view has been created
                    SetNativeControl(nativeLayout);

                }

                var oldElement = e.OldElement;

                // Cookies are written before LoadUrl so the first request carries them. For
                // example, a cookie named "sid" with value "abc" and domain "h.com" becomes
                // SetCookie("h.com", "sid=abc").
                if (e.NewElement != null)
                {
                    var view = e.NewElement;

                    if (view != null)
                    {
                        var cookieManager = CookieManager.Instance;

                        cookieManager.SetAcceptCookie(true);


                        var cookies = view.getCookies();

                        for (int col = 0; col < cookies.Count; col++)
                        {
                            cookieValue = cookies[col].Value;
                            cookieDomain = cookies[col].Domain;
                            cookieName = cookies[col].Name;

                            cookieManager.SetCookie(cookieDomain, cookieName + "=" + cookieValue);
                        }

                        // Loads Source directly, without the empty check that Load applies.
                        webView.LoadUrl(e.NewElement.Source);

                        
                    }

                }
            }
            catch (Exception e1)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[ERROR][" + nameof(WKWebViewRenderer) + "][" + nameof(OnElementChanged) + "] :" + e1.Message);
                // Errors are logged and passed back to Xamarin.Forms. Load also rethrows, but
                // OnElementPropertyChanged catches those errors.
                throw e1;
            }
        }

        /// <summary>
        /// Only a change to Source reloads the page. Other properties go to the base renderer, and
        /// nothing happens while Element or Control is missing.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                if (Element == null || Control == null)
                {
                    return;
                }

                if (e.PropertyName == VWWKWebview.SourceProperty.PropertyName)
                {
                    this.Load();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[ERROR][" + nameof(WKWebViewRenderer) + "][" + nameof(OnElementPropertyChanged) + "] :" + ex.Message);
            }
        }

        /// <summary>
        /// Copies the element's cookies again on every load, so cookies added since the first load
        /// are sent as well. A null or empty Source, or a missing WebView, leaves the page
        /// unchanged.
        /// </summary>
        void Load()
        {
            try
            {
                if (Element == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(Element.Source) && webView != null)
                {
                    var cookieManager = CookieManager.Instance;

                    cookieManager.SetAcceptCookie(true);

                    var collections = new Dictionary<string, string>();
                    var cookies = Element.getCookies();

                    for (int col = 0; col < cookies.Count; col++)
                    {
                        cookieValue = cookies[col].Value;
                        cookieDomain = cookies[col].Domain;
                        cookieName = cookies[col].Name;

                        cookieManager.SetCookie(cookieDomain, cookieName + "=" + cookieValue);
                        collections[cookieName] = cookieManager.GetCookie(cookieDomain);
                    }

                    webView.LoadUrl(Element.Source);
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[ERROR][" + nameof(WKWebViewRenderer) + "][" + nameof(Load) + "] :" + e.Message);
                throw e;
            }
        }

        void onSourceChanged(VWWKWebview view)
        {
            try
            {
                var url = view.Source;
                if (!string.IsNullOrEmpty(url))
                {
                    webView.LoadUrl(url);
                }
                else
                {
                    webView.LoadUrl("about:blank");
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[Exception][" + nameof(WKWebViewRenderer) + "][" + nameof(onSourceChanged) + "] :" + e.Message);
            }

        }

        /// <summary>
        /// Encodes the last path segment of Element.Source and replaces each occurrence of it in
        /// sourceStr. For example, a Source ending in "my report.pdf" turns that segment into
        /// "my%20report.pdf", and a query string stays part of the segment, so "a.pdf?x=1" becomes
        /// "a.pdf%3Fx%3D1". If anything throws, such as a null Element, or an empty segment when
        /// Source ends in "/", the input is returned unchanged.
        /// </summary>
        public string GetNSEscapedUrl(string sourceStr)
        {
            string url = sourceStr;
            try
            {
                string baseUrlStr = Path.GetFileName(Element.Source);
                string escapedStr = Uri.EscapeDataString(baseUrlStr);
                url = url.Replace(baseUrlStr, escapedStr);
            }
            catch (Exception e)
            {
                Console.WriteLine("UrlException" + e.Message);
            }


            return url;
        }



    }
}
