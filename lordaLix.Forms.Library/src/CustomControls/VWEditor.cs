/*
 * Editor control that adds bindable text color, border visibility, border color, editability and
 * previous/next strings, plus a navigation event that outside code raises through
 * OnNavigationButtonTapped. Each added property has a one-way default binding mode, so values flow
 * from a binding source into the control, and this class only stores them without acting on them.
 */
using lordaLix.RT.Library;
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Custon control for editor with special functions
    /// </summary>
   public  class VWEditor: Editor, INavigationControl
    {
        /// <summary>
        /// Defaults to black; the getter and setter below read and write through this registration.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(VWEditor), Color.Black, BindingMode.OneWay);
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public static readonly BindableProperty IsBorderVisibleProperty = BindableProperty.Create("IsBorderVisible", typeof(bool), typeof(VWEditor), true, BindingMode.OneWay);
        public bool IsBorderVisible
        {
            get { return (bool)GetValue(IsBorderVisibleProperty); }
            set { SetValue(IsBorderVisibleProperty, value); }
        }

        /// <summary>
        /// The default border color is a fixed hex value, the same one the entry and frame controls
        /// use.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(VWEditor), (Color.FromHex("a5a5a5")), BindingMode.OneWay);
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// Next and Previous are plain strings that default to null, and this class only stores
        /// them.
        /// </summary>
        public static readonly BindableProperty NextProperty = BindableProperty.Create("Next", typeof(string), typeof(VWEditor), null, BindingMode.OneWay);
        public string Next
        {
            get { return (string)GetValue(NextProperty); }
            set { SetValue(NextProperty, value); }
        }

        public static readonly BindableProperty PreviousProperty = BindableProperty.Create("Previous", typeof(string), typeof(VWEditor), null, BindingMode.OneWay);
        public string Previous
        {
            get { return (string)GetValue(PreviousProperty); }
            set { SetValue(PreviousProperty, value); }
        }

        public event NavigationControlEventHandler NavigationEvent;
       
        /// <summary>
        /// Passes on the caller's sender and args unchanged instead of substituting this control,
        /// and does nothing when no handler is attached.
        /// </summary>
        public void OnNavigationButtonTapped(object sender, NavigationControlEventArgs args)
        {
            if(NavigationEvent != null)
            {
                NavigationEvent(sender, args);
            }
        }

        /// <summary>
        /// Defaults to true, so an editor counts as editable unless a binding or caller turns it
        /// off.
        /// </summary>
        public static readonly BindableProperty IsEditableProperty = BindableProperty.Create("IsEditable", typeof(bool), typeof(VWEditor), true, BindingMode.OneWay);
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
    }
}
