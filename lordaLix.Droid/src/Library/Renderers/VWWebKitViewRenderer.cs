/*
 * Hosts a WebView inside a Xamarin.Forms VWWebKitView and bridges messages both ways between page
 * scripts and the Forms element. The native layout and its WebView are built and configured once,
 * the first time an element arrives with no Control, and are reused when the element is swapped.
 * Page scripts reach a handler object registered under MSG_XAMARIN, and its MessageReceived events
 * are passed to the attached element's OnMessageReceived. In the other direction, the element's
 * ScriptRequested event resolves any pending synchronous exec task and evaluates the data in the
 * page on the main thread. A change to Source reloads the page, and Dispose wipes the WebView's
 * history and cache unless the app is flagged as killed.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using lordaLix.Droid;
using lordaLix.Droid.Library.Utils;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Xamarin.Forms.Application;
using XWebView = Xamarin.Forms.WebView;

[assembly: Xamarin.Forms.ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.VWWebKitView), typeof(lordaLix.Droid.Library.Renderers.VWWebKitViewRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    /// <summary>
    /// Renders VWWebKitView as a LinearLayout that wraps the WebView from the inflated layout.
    /// </summary>
    public class VWWebKitViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<VWWebKitView, Android.Widget.LinearLayout>
    {
        /// <summary>
        /// Set once from the inflated layout and shared by every handler below. onDisposeWebView
        /// sets it to null, and after that the handlers' WebView calls throw inside their own try
        /// blocks and are only logged.
        /// </summary>
        public Android.Webkit.WebView webView;
        /// <summary>
        /// Page scripts can call this object under the MSG_XAMARIN name. It is created with the
        /// native control, so one handler serves every element this renderer attaches.
        /// </summary>
        VWWebViewScriptMessageHandler scriptMessageHandler;
        VWWebViewClient CallBackClient;
        VWWebChromeClient ChromeClient;

        internal bool _ignoreSourceChanges;
        public WebNavigationEvent _lastBackForwardEvent;

        /// <summary>
        /// Page scripts must use this name to reach the handler, and the same name is used to
        /// remove the interface when the element goes away with no replacement.
        /// </summary>
        private const string MSG_XAMARIN = "xamanywhere";
        private const string MSG_NATIVE = "native";

        /// <summary>
        /// Creates and configures the native view only while Control is null, then moves the event
        /// subscriptions from the old element to the new one. All steps share one try block, so a
        /// failure part way leaves the setup unfinished and is only logged.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<VWWebKitView> e)
        {
            try
            {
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
                        CallBackClient = new VWWebViewClient(this);
                        // The chrome client is built around the WebView here but is only attached
                        // after the settings and the JavaScript interface have been applied.
                        ChromeClient = new VWWebChromeClient(webView);
                        webView.SetWebViewClient(CallBackClient);

                        // SetWebContentsDebuggingEnabled exists from API 19. It is a process-wide
                        // switch, and the app's debug option decides whether desktop Chrome can
                        // inspect the page.
                        if ((int)Build.VERSION.SdkInt >= 19)
                        {
                            Android.Webkit.WebView.SetWebContentsDebuggingEnabled(AppManager.GetAppManager().GetDebugOption());
                        }
                    }

                    // Needs the current Activity and this renderer, so it can only be created once
                    // the Activity exists.
                    scriptMessageHandler = new VWWebViewScriptMessageHandler(Xamarin.Essentials.Platform.CurrentActivity, this);

                    //Attach callbacks                  
                    scriptMessageHandler.MessageReceived += (sender, evntargs, message) =>
                    {
                        // Reads Element when each message arrives, so messages always go to
                        // whichever element is attached at that moment.
                        Element.OnMessageReceived(message);
                    };

                    // JavaScript must be enabled for the MSG_XAMARIN bridge and for the
                    // callbackFromNative calls sent by SendJavascript.
                    webView.Settings.JavaScriptEnabled = true;
                    webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                    webView.Settings.SetLayoutAlgorithm(WebSettings.LayoutAlgorithm.Normal);
                    webView.Settings.SaveFormData = false;
                    webView.Settings.SavePassword = false;
                    webView.Settings.AllowContentAccess = true;
                    webView.Settings.AllowFileAccess = true;
                    // Pages may load file URLs, but scripts running from a file URL cannot read
                    // other files or reach other origins.
                    webView.Settings.AllowFileAccessFromFileURLs = false;
                    webView.Settings.AllowUniversalAccessFromFileURLs = false;
                    webView.Settings.DomStorageEnabled = true;
                    webView.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
                    webView.Settings.SetPluginState(WebSettings.PluginState.OnDemand);

                    Context context = Android.App.Application.Context;

                    Android.Content.PM.PackageInfo packageInfo = context.PackageManager.GetPackageInfo(
                        context.PackageName, 0);

                    // Adds the app's VersionName after a fixed tag. For example, a default agent
                    // "X" with VersionName "2.1" becomes "X [tag/2.1]", where tag is the literal
                    // in the format call.
                    string newUagent = String.Format("{0} [{1}/{2}]", webView.Settings.UserAgentString, "Unify", packageInfo.VersionName);
                    webView.Settings.UserAgentString = newUagent;

                    string s = webView.Settings.UserAgentString;

                    // After this call, page scripts see the handler as window.xamanywhere.
                    webView.AddJavascriptInterface(scriptMessageHandler, MSG_XAMARIN);
                    webView.SetWebChromeClient(ChromeClient);

                    //Tell Xamarin that this view has been created
                    SetNativeControl(nativeLayout);

                }

                // Subscribes to the new element's events and then navigates to its Source.
                // UseWideViewPort and LoadWithOverviewMode are set here, after Load has started,
                // and they apply to every later page.
                if (e.NewElement != null)
                {
                    var view = e.NewElement;

                    view.ScriptRequested += onScriptRequested;
                    view.ClearCookiessAndCache += onClearCookiesRequested;

                    this.Load();
                    webView.ClearView();
                    webView.Measure(100, 100);
                    webView.Settings.UseWideViewPort = true;
                    webView.Settings.LoadWithOverviewMode = true;
                }
                // The interface is removed only when no new element replaces the old one, because
                // a replacement reuses the same WebView and bridge. The old element is
                // unsubscribed and disposed in both cases.
                if (e.OldElement != null)
                {
                    if (e.NewElement == null)
                    {
                        webView.RemoveJavascriptInterface(MSG_XAMARIN);
                    }

                    var view = e.OldElement;
                    view.ScriptRequested -= onScriptRequested;
                    view.ClearCookiessAndCache -= onClearCookiesRequested;



                    view.Dispose();
                }
            }
            catch (Exception e1)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[ERROR][VWWebKitViewRenderer][OnElementChanged] :" + e1.Message);
            }
        }

        /// <summary>
        /// Clears child views, history and the cache (including disk files), then shows about:blank
        /// before dropping the reference. Any exception is swallowed, so a half-finished cleanup
        /// leaves no trace in the log.
        /// </summary>
        void onDisposeWebView()
        {
            try
            {
                AppManager.Timber?.Log(LogSeverity.Verbose, "[" + nameof(VWWebKitViewRenderer) + "][OnDisposeWebView]");
                webView.RemoveAllViews();
                webView.ClearHistory();
                webView.ClearCache(true);

                webView.LoadUrl("about:blank");

                //Clean Memory
                webView = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the WebView cache, including disk files, before clearing the cookies through
        /// CookiesHelper. If the cache call throws, the cookies are not cleared.
        /// </summary>
        void onClearCookiesRequested(object sender, EventArgs ea)
        {
            try
            {
                AppManager.Timber?.Log(LogSeverity.Verbose, "[VWWebViewRenderer][" + nameof(onClearCookiesRequested) + "]");
                webView.ClearCache(true);

                CookiesHelper.ClearCookies();
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Verbose, "[Exception][VWWebViewRenderer][" + nameof(onClearCookiesRequested) + "] : " + e.Message);
            }

        }

        /// <summary>
        /// The event may be raised off the UI thread, so evaluating the script is posted to the
        /// main thread. The pending task is resolved immediately, without waiting for the script to
        /// run.
        /// </summary>
        void onScriptRequested(object sender, string scriptData)
        {
            try
            {
                // A plugin answer is also the return value of a pending synchronous exec call.
                VWWebViewScriptMessageHandler.ResultTask?.TrySetResult(scriptData);
                Device.BeginInvokeOnMainThread(() =>
                {
                    SendJavascript(prepareScript(scriptData));
                });
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[Exception][VWWebViewRenderer][onScriptRequested] : " + e.Message);
            }
        }

        /// <summary>
        /// Inserts the data as-is, with no quoting, so it must already be a valid JavaScript
        /// expression. For example, {"id":1} becomes anywhere.callbackFromNative({"id":1});
        /// </summary>
        string prepareScript(string data)
        {
            return "anywhere.callbackFromNative(" + data + ");";
        }

        void SendJavascript(string javascript)
        {
            try
            {
                // EvaluateJavascript is available from API 19, and the null callback throws away
                // the script's result. Older devices run the script by loading it as a javascript:
                // URL.
                if ((int)Build.VERSION.SdkInt >= 19)
                {
                    webView.EvaluateJavascript(javascript, null);
                }
                else
                {
                    webView.LoadUrl("javascript:" + javascript);
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Verbose, "[Exception][VWWebViewRenderer][" + nameof(SendJavascript) + "] : " + e.Message);
            }

        }

        /// <summary>
        /// Only a change to Source triggers a reload. Other properties are left to the base
        /// renderer, and nothing happens while Element or Control is missing.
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

                if (e.PropertyName == VWWebKitView.SourceProperty.PropertyName)
                {
                    this.Load();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Verbose, "[Exception][VWWebKitViewRenderer][OnElementPropertyChanged] :" + ex.Message);
            }
        }
        void onSourceChanged(VWWebKitView view)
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
                AppManager.Timber.Log(LogSeverity.Verbose, "[Exception][" + nameof(VWWebKitViewRenderer) + "][" + nameof(onSourceChanged) + "] :" + e.Message);
            }
        }
        /// <summary>
        /// A null or empty Source leaves the current page showing, whereas onSourceChanged would
        /// load about:blank.
        /// </summary>
        void Load()
        {
            try
            {
                if (Element == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(Element.Source))
                {
                    webView.LoadUrl(Element.Source);
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[ERROR][" + nameof(VWWebKitViewRenderer) + "][" + nameof(Load) + "] :" + e.Message);
            }
        }
        /// <summary>
        /// The base renderer is disposed first, and the entry log is always written at Error
        /// severity.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);

            AppManager.Timber.Log(LogSeverity.Error, "[ERROR][" + nameof(VWWebKitViewRenderer) + "][" + nameof(Dispose) + "] ");

            try
            {
                disposing = false;

                if (disposing)
                {
                    if (Control != null && webView != null)
                    {
                        webView.StopLoading();
                    }

                    if (Element != null && Element != null)
                    {
                        Element.ScriptRequested -= onScriptRequested;
                    }
                }

                // When the app is not flagged as killed, the WebView is wiped and released through
                // onDisposeWebView.
                if (!AppManager.IsAppKilled)
                {
                    onDisposeWebView();
                    AppManager.IsAppKilled = false;
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[ERROR][" + nameof(VWWebKitViewRenderer) + "][" + nameof(Dispose) + "] :" + e.Message);
            }

        }

        void DisposeWebView(bool disposing)
        {
            try
            {
                disposing = false;
                if (disposing)
                {
                    if (Control != null && webView != null)
                    {
                        webView.StopLoading();
                    }

                    if (Element != null && Element != null)
                    {
                        Element.ScriptRequested -= onScriptRequested;
                    }

                    onDisposeWebView();
                }
           }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[ERROR][" + nameof(VWWebKitViewRenderer) + "][" + nameof(DisposeWebView) + "] :" + e.Message);
            }

        }

        //Layout that holds webview inside our Custom renderer
        LinearLayout nativeLayout = new LinearLayout(Xamarin.Essentials.Platform.CurrentActivity);
    }
}
