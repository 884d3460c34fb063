/*
 * Code-behind for a ContentPage whose content InitializeComponent builds from XAML.
 */
using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    public partial class ThumbItPage : ContentPage
    {
        public ThumbItPage()
        {
            InitializeComponent();
        }
    }
}
