/*
 * A content page whose constructor only loads its XAML.
 */
using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    public partial class Dummy : ContentPage
    {
        public Dummy()
        {
            InitializeComponent();
        }
    }
}
