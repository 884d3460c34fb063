using System.Net;
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Web view for reports and files. The renderer puts the cookies given to setCookies into the
    /// platform cookie store before it loads Source, so the page loads in the same session.
    /// </summary>
    public class VWWKWebview : View
    {
        private CookieCollection cookies = new CookieCollection();
        private string reportUrl;

        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(string), typeof(VWWKWebview), null, BindingMode.OneWay);
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool isReportView { get; set; }

        /// <summary>
        /// A null collection leaves no cookies.
        /// </summary>
        public void setCookies(CookieCollection cookieCollection)
        {
            cookies = cookieCollection ?? new CookieCollection();
        }

        public CookieCollection getCookies()
        {
            return cookies;
        }

        public void setReportUrl(string url)
        {
            reportUrl = url;
        }
    }
}
