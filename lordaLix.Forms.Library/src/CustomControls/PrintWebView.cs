using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Web view for printing. The renderer loads SourceString as HTML and prints the page each
    /// time Print changes.
    /// </summary>
    public class PrintWebView : View
    {
        /// <summary>
        /// Default null. The renderer loads SourceString, not this value.
        /// </summary>
        public static readonly BindableProperty SourceUrlProperty = BindableProperty.Create("SourceUrl", typeof(string), typeof(PrintWebView), null, BindingMode.OneWay);
        public string SourceUrl
        {
            get { return (string)GetValue(SourceUrlProperty); }
            set { SetValue(SourceUrlProperty, value); }
        }

        public static readonly BindableProperty SourceStringProperty = BindableProperty.Create("SourceString", typeof(string), typeof(PrintWebView), null, BindingMode.OneWay);
        public string SourceString
        {
            get { return (string)GetValue(SourceStringProperty); }
            set { SetValue(SourceStringProperty, value); }
        }

        /// <summary>
        /// Print works as a trigger: each change of value prints, in either direction. Setting the
        /// value it already holds raises no change and prints nothing.
        /// </summary>
        public static readonly BindableProperty PrintProperty = BindableProperty.Create("Print", typeof(bool), typeof(PrintWebView), false, BindingMode.OneWay);
        public bool Print
        {
            get { return (bool)GetValue(PrintProperty); }
            set { SetValue(PrintProperty, value); }
        }
    }
}
