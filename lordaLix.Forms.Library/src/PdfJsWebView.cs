using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    /// <summary>
    /// Web view that shows the PDF at Uri (a local file path or a URL). Setting Uri loads it.
    /// </summary>
    public class PdfJsWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(PdfJsWebView), null, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                string uri = newValue as string;
                ((PdfJsWebView)bindable).Source = string.IsNullOrEmpty(uri) ? null : new UrlWebViewSource { Url = uri };
            });

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
