/*
 * Android renderer for the RDLPDFWebView control, registered through the assembly-level
 * ExportRenderer attribute. Once the base renderer has built the native WebView, it enables
 * JavaScript and zooming with the built-in zoom controls.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using lordaLix.Forms.Library;
using lordaLix.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RDLPDFWebView), typeof(lordaLix.Droid.AndroidRDLPDFWebViewRenderer))]
namespace lordaLix.Droid
{
    public class AndroidRDLPDFWebViewRenderer : WebViewRenderer
    {
        RDLPDFWebView webView;

        
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            // Control is created by base.OnElementChanged, so the settings must come after that
            // call; it can still be null when the element is being removed.
            if (Control != null)
            {
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.SetSupportZoom(true);
                Control.Settings.BuiltInZoomControls = true;
            }
            if (e.NewElement != null)
            {
                webView = (RDLPDFWebView)e.NewElement;
            }
        }
    }
}
