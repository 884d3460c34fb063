using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Label showing an icon glyph (see FontAwesomeHelper). The renderer copies Source into Text
    /// and switches to the icon font.
    /// </summary>
    public class VWFontLabel : Label
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(string), typeof(VWFontLabel), null, BindingMode.OneWay);
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
