/*
 * Shows HTML or a URL from a PrintWebView in an Android WebView and prints it when asked. The
 * first element change inflates the layout and configures the WebView once. Each new element then
 * loads its content, with a non-empty SourceString preferred over SourceUrl. Later property
 * changes reload or print through Load and Print. The script, cookie and dispose helpers act on
 * the same webView field.
 */
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using System;
using System.ComponentModel;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using Mobile.Droid.Library;
using lordaLix.Droid.Library.Utils;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.PrintWebView), typeof(lordaLix.Droid.Library.Renderers.PrintWebViewRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    /// <summary>
    /// Renders a PrintWebView as a LinearLayout inflated from XamarinWebViewLayout, with an Android
    /// WebView found inside it by id. Source and print requests arrive as bindable property
    /// changes on the element.
    /// </summary>
    public class PrintWebViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<PrintWebView, LinearLayout>
    {
        private LinearLayout nativeLayout = new LinearLayout(Platform.CurrentActivity);
        /// <summary>
        /// Found in the inflated layout by id; onDisposeWebView sets it back to null.
        /// </summary>
        public WebView webView;

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<PrintWebView> e)
        {
            try
            {
                base.OnElementChanged(e);
                // Control is null only on the first element change, so inflation and WebView
                // configuration happen once per renderer.
                if (Control == null)
                {
                    LinearLayout _nativeLayout = (LinearLayout)LayoutInflater.From(Platform.CurrentActivity).Inflate(Resource.Layout.XamarinWebViewLayout, null, false);
                    if (webView == null)
                    {
                        webView = _nativeLayout.FindViewById<WebView>(Resource.Id.appView);
                        // Remote debugging of web contents follows the app's debug option. The
                        // setting applies to every WebView in the app, and the API exists from
                        // KitKat on.
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                        {
                            WebView.SetWebContentsDebuggingEnabled(AppManager.GetAppManager().GetDebugOption());
                        }
                    }
                    // JavaScript and DOM storage are on and form and password saving are off. File
                    // access is allowed, but scripts in file URLs may not reach other files or
                    // origins.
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
                    var userAgent = webView.Settings.UserAgentString;
                    SetNativeControl(_nativeLayout);
                }
                // Runs for every new element after the one-time setup. Wide viewport with overview
                // mode zooms out so the page fits the view width.
                if (e.NewElement != null)
                {
                    var element = e.NewElement;
                    webView.ClearView();
                    webView.Measure(100, 100);
                    webView.Settings.UseWideViewPort = true;
                    webView.Settings.LoadWithOverviewMode = true;
                    // A non-empty SourceString is loaded in preference to SourceUrl; with neither
                    // set, nothing is loaded.
                    if (!string.IsNullOrEmpty(element.SourceString))
                    {
                        Load(1);
                    }
                    else if (!string.IsNullOrEmpty(element.GetValue(PrintWebView.SourceUrlProperty)?.ToString()))
                    {
                        Load(0);
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[ERROR][PrintWebViewRenderer][OnElementChanged] :{ex.Message}");
            }
        }
        /// <summary>
        /// Blanks, clears and pauses the WebView, then drops the reference. PauseTimers pauses
        /// JavaScript timers for all WebViews in the process, not just this one.
        /// </summary>
        private void onDisposeWebView()
        {
            try
            {
                webView.RemoveAllViews();
                webView.ClearHistory();
                webView.ClearCache(true);
                webView.LoadUrl("about:blank");
                webView.PauseTimers();
                webView = null;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Warning, "PrintWebViewRenderer.onDisposeWebView" + ex.Message);
            }
        }
        /// <summary>
        /// Clears the WebView cache including disk files, then the cookies through CookiesHelper.
        /// </summary>
        private void onClearCookiesRequested(object sender, EventArgs ea)
        {
            try
            {
                webView.ClearCache(true);
                CookiesHelper.ClearCookies();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[Exception][PrintWebViewRenderer][onClearCookiesRequested] : {ex.Message}");
            }
        }
        /// <summary>
        /// Passes script data to the page on the main thread as an argument to
        /// anywhere.callbackFromNative.
        /// </summary>
        private void onScriptRequested(object sender, string scriptData)
        {
            try
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    SendJavascript(prepareScript(scriptData));
                });

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[Exception][PrintWebViewRenderer][onScriptRequested] : {ex.Message}");
            }
        }
        private string prepareScript(string data)
        {

            // The data is inserted as given, so it must already be a valid JavaScript expression:
            // {"a":1} becomes anywhere.callbackFromNative({"a":1});
            return $"anywhere.callbackFromNative({data});";
        }
        /// <summary>
        /// EvaluateJavascript is used from KitKat on; older versions run the script by loading a
        /// javascript: URL.
        /// </summary>
        private void SendJavascript(string javascript)
        {
            try
            {


                if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
                {
                    webView.EvaluateJavascript(javascript, null);
                }
                else
                {
                    webView.LoadUrl("javascript:" + javascript);
                }

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: $"[Exception][PrintWebViewRenderer][SendJavascript] : {ex.Message}");
            }
        }
        /// <summary>
        /// Only the SourceUrl, SourceString and Print properties trigger work, and changes that
        /// arrive before the native control exists are ignored.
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
                if (e.PropertyName == PrintWebView.SourceUrlProperty.PropertyName)
                {
                    // Load(0) loads the page at SourceUrl.
                    Load(0);
                }
                else if (e.PropertyName == PrintWebView.SourceStringProperty.PropertyName)
                {
                    Load(1);
                }
                else if (e.PropertyName == PrintWebView.PrintProperty.PropertyName)
                {
                    Print();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: $"[Exception][PrintWebViewRenderer][OnElementPropertyChanged] :{ex.Message}");
            }
        }
        /// <summary>
        /// Loads a VWWebKitView's Source URL, or a blank page when it is null or empty.
        /// </summary>
        private void onSourceChanged(VWWebKitView view)
        {
            try
            {
                var uri = view.Source;
                if (!string.IsNullOrEmpty(uri))
                {
                    webView.LoadUrl(uri);
                }
                else
                {
                    webView.LoadUrl("about:blank");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: $"[Exception][VWWebKitViewRenderer][onSourceChanged] :{ex.Message}");
            }
        }

        /// <summary>
        /// Any non-zero sourceType loads SourceString as UTF-8 HTML with an empty base URL; 0 loads
        /// SourceUrl only when it is non-empty. Errors are logged and rethrown to the calling
        /// handler, which logs them again.
        /// </summary>
        private void Load(int sourceType)
        {
            try
            {
                if (sourceType != 0)
                {
                    webView.LoadDataWithBaseURL("", Element.SourceString, "text/html", "UTF-8", "");
                }
                else
                {
                    var url = Element.GetValue(PrintWebView.SourceUrlProperty)?.ToString();
                    if (!string.IsNullOrEmpty(url))
                    {
                        webView.LoadUrl(url);
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: $"[ERROR][PrintWebViewRenderer][Load] :{ex.Message}");
                throw ex;
            }
        }

        /// <summary>
        /// Hands the WebView to DSPrinterHelper. Errors are logged and rethrown to
        /// OnElementPropertyChanged, which logs them again.
        /// </summary>
        private void Print()
        {
            try
            {
                DSPrinterHelper.PrintWebView(webView);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(Severity: LogSeverity.Error, Message: $"[ERROR][PrintWebViewRenderer][Print] :{ex.Message}");
                throw ex;
            }
        }
    }
}
