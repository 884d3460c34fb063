/*
 * Guards loading for a Xamarin.Forms web view renderer on Android by checking URLs against
 * WhitelistHelper.IsWhitelistURL at page start, on navigation override and on resource
 * interception. A page start or navigation that is not whitelisted is stopped and logged. A
 * resource that is not whitelisted is replaced by an empty plain-text response. When a page
 * finishes, the client climbs from the renderer's element to the nearest PageBase and calls
 * HideBusy on it. GetFileFromLocal opens a local file as a response and picks its MIME type from
 * the file extension.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.Runtime;
using Android.Webkit;
using lordaLix.Droid.Library.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT.Library.Utils;
using WebView = Android.Webkit.WebView;

namespace lordaLix.Droid
{
    public class VWWebViewClient : WebViewClient
    {
        VWWebKitViewRenderer _renderer;
        WebNavigationEvent _lastEvent;

        /// <summary>
        /// Read through _renderer on every access, so it always gives the renderer's current
        /// Element, which may be null.
        /// </summary>
        VWWebKitView WebKitView => _renderer.Element;

        public VWWebViewClient(VWWebKitViewRenderer renderer)
        {
            try
            {
                // A null renderer is logged instead of thrown, so construction completes with
                // _renderer null. WebKitView then throws inside OnPageFinished's try, and that
                // error is only logged.
                if (renderer == null)
                {
                    throw new System.ArgumentNullException("renderer");
                }

                _renderer = renderer;
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[Exception][VWWebKitNavigationDelegate][VWWebKitNavigationDelegate] :" + ex.Message);
            }
        }

        #region "view"
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }

        public override void OnLoadResource(WebView view, string url)
        {
            base.OnLoadResource(view, url);
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            #region "Checking Whitelisted URL"
            // Only whitelisted URLs reach the base. For any other URL, loading is stopped and
            // base.OnPageStarted is skipped.
            if (WhitelistHelper.IsWhitelistURL(url))
            {
                base.OnPageStarted(view, url, favicon);
            }
            else
            {
                view.StopLoading();
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebViewClient][OnPageStarted] : URL not Whitelisted");
            }
            #endregion
        }

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);

            try
            {
                // Returns early when the renderer has no element, because the parent walk below
                // needs a starting point.
                if (WebKitView == null)
                {
                    return;
                }

                var args = new WebNavigatedEventArgs(_lastEvent, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success);
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "VWWebKitNavigationDelegate :: DidFinishNavigation");

                // The page has loaded: the page that holds the browser ends its busy overlay.
                Element page = WebKitView;
                // Follows Parent links until it reaches a PageBase or runs out of parents. If no
                // PageBase is found, the null-conditional call does nothing.
                while (page != null && !(page is lordaLix.Forms.Library.PageBase))
                    page = page.Parent;
                (page as lordaLix.Forms.Library.PageBase)?.HideBusy();
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[Exception][VWWebKitNavigationDelegate][DidFinishNavigation] :" + ex.Message);
            }
        }

        public override void DoUpdateVisitedHistory(WebView view, string url, bool isReload)
        {
            base.DoUpdateVisitedHistory(view, url, isReload);
        }

        [Obsolete("deprecated")]
        public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
        {
            base.OnReceivedError(view, errorCode, description, failingUrl);
        }

        public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
            base.OnReceivedHttpError(view, request, errorResponse);
        }

        public override void OnReceivedLoginRequest(WebView view, string realm, string account, string args)
        {
            base.OnReceivedLoginRequest(view, realm, account, args);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebViewClient][ShouldOverrideUrlLoading] request : " + url);
            #region "Checking Whitelisted URL"
            // Returning true keeps the WebView from loading the URL. For whitelisted URLs, the
            // base result of false lets the load go ahead.
            if (WhitelistHelper.IsWhitelistURL(url))
            {
                return base.ShouldOverrideUrlLoading(view, url);
            }
            else
            {
                view.StopLoading();
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebViewClient][ShouldOverrideUrlLoading] : URL not Whitelisted");
                return true;
            }
            #endregion
        }

        /// <summary>
        /// By default, the WebResourceRequest overloads of ShouldInterceptRequest and
        /// ShouldOverrideUrlLoading forward to these string overloads, so the whitelist also
        /// applies on newer Android versions.
        /// </summary>
        [Obsolete("deprecated")]
        public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
        {
            lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebViewClient][ShouldInterceptRequest] request : " + url);

            #region "Checking Whitelisted URL"
            if (WhitelistHelper.IsWhitelistURL(url))
            {
                return base.ShouldInterceptRequest(view, url);
            }
            else
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebViewClient][ShouldInterceptRequest] : URL not Whitelisted");
                // A null data stream gives an empty body, so the blocked resource loads as
                // nothing. Returning null, as the base does, would let the WebView fetch it
                // normally.
                return new WebResourceResponse("text/plain", "UTF-8", null);
            }
            #endregion
        }

        /// <summary>
        /// To fetch the web resource from the local file
        /// </summary>
        private WebResourceResponse GetFileFromLocal(string fileName)
        {
            // An unrecognised extension leaves the MIME type empty. The checks are case-sensitive,
            // so "LOGO.PNG" matches none of them.
            string mimeType = "";
            Stream fileInputStream;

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
                int length = fileName.Length;
                int charIndex = fileName.LastIndexOf(".");
                // For "img/photo.jpeg" (length 14, last dot at index 9), takeupto is 4, so the
                // type becomes "image/jpeg".
                int takeupto = length - charIndex - 1;

                mimeType = "image/" + fileName.Substring(charIndex + 1, takeupto);
            }
            else if (fileName.EndsWith(".htm") || fileName.EndsWith(".html"))
            {
                mimeType = "text/html";
            }

            try
            {
                // Only FileNotFoundException is caught, and it returns null. Other I/O errors,
                // such as a missing directory, propagate to the caller. On success the open stream
                // is handed to the WebResourceResponse.
                fileInputStream = new FileStream(fileName, FileMode.Open);
            }
            catch (FileNotFoundException ex)
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "VWWebViewClient.GetFileFromLocal" + ex.Message);
                return null;
            }
            return new WebResourceResponse(mimeType, "UTF-8", fileInputStream);
        }

        private string GetCurrentUrl()
        {
            return "";
        }
        #endregion
    }
}
