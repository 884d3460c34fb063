using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    /// <summary>
    /// Web view for report PDFs; the platform renderer turns on JavaScript and zoom.
    /// </summary>
    public class RDLPDFWebView : WebView
    {
    }
}
