using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Picker with a border, a placeholder and a drop-down icon, drawn by the platform renderer.
    /// TextColor is the Picker's own.
    /// </summary>
    public class VWPicker : Picker
    {
        public static readonly BindableProperty IsBorderVisibleProperty = BindableProperty.Create("IsBorderVisible", typeof(bool), typeof(VWPicker), true, BindingMode.OneWay);
        public bool IsBorderVisible
        {
            get { return (bool)GetValue(IsBorderVisibleProperty); }
            set { SetValue(IsBorderVisibleProperty, value); }
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(VWPicker), Color.FromHex("a5a5a5"), BindingMode.OneWay);
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// Hint shown while nothing is selected.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(VWPicker), null, BindingMode.OneWay);
        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public static readonly BindableProperty IsIconVisibleProperty = BindableProperty.Create("IsIconVisible", typeof(bool), typeof(VWPicker), true, BindingMode.OneWay);
        public bool IsIconVisible
        {
            get { return (bool)GetValue(IsIconVisibleProperty); }
            set { SetValue(IsIconVisibleProperty, value); }
        }

        /// <summary>
        /// The renderer shows the black arrow for Color.Black and the white one for any other value.
        /// </summary>
        public static readonly BindableProperty IconColorProperty = BindableProperty.Create("IconColor", typeof(Color), typeof(VWPicker), Color.Black, BindingMode.OneWay);
        public Color IconColor
        {
            get { return (Color)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }
    }
}
