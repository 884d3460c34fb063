/*
 * Adds to Entry a bindable HasBorder flag that defaults to true; the class only stores the value
 * and returns it.
 */
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class ExtEntry : Entry
    {
        public static readonly BindableProperty HasBorderProperty = BindableProperty.Create(
            propertyName: "HasBorder",
            returnType: typeof(bool),
            declaringType: typeof(VWEntry),
            defaultValue: true);

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }
    }
}
