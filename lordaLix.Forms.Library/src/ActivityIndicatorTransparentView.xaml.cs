/*
 * Code-behind for a ContentView whose content InitializeComponent builds from its XAML.
 */
using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    public partial class ActivityIndicatorTransparentView : ContentView
    {

        public ActivityIndicatorTransparentView()
        {
            InitializeComponent();
        }
    }
}
