/*
 * Frame with bindable border width, visibility, color and radius, each with a two-way default
 * binding mode. Of these, only BorderColor reaches the base frame, through a binding the
 * constructor creates from BorderColor to the frame's outline color.
 */
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class VWFrame : Frame
    {
        /// <summary>
        /// Defaults are width 1, border visible and radius 2; this class only stores these values.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(int), typeof(VWFrame), 1, BindingMode.TwoWay);
        public static readonly BindableProperty IsBorderVisibleProperty = BindableProperty.Create("IsBorderVisible", typeof(bool), typeof(VWFrame), true, BindingMode.TwoWay);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(VWFrame), (Color.FromHex("a5a5a5")), BindingMode.TwoWay);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(int), typeof(VWFrame), 2, BindingMode.TwoWay);

        public int BorderWidth
        {
            get { return (int)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public bool IsBorderVisible
        {
            get { return (bool)GetValue(IsBorderVisibleProperty); }
            set { SetValue(IsBorderVisibleProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public int BorderRadius
        {
            get { return (int)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }

        public VWFrame()
        {
            // The binding source is this control itself, so BorderColor drives OutlineColor from
            // construction onward, starting with BorderColor's default. The two-way mode writes
            // any outline color change back into BorderColor.
            SetBinding(OutlineColorProperty, new Binding(BorderColorProperty.PropertyName, BindingMode.TwoWay, source: this));
            
        }


    }
}
