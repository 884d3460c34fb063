using Xamarin.Forms;

namespace lordaLix.RT.UI.UserControls
{
    /// <summary>
    /// The full-screen progress page MainActivity's back press leaves alone (it only tests for
    /// this type). Nothing in the repo shows one, so it has no content of its own.
    /// </summary>
    public class VWCustomProgressLoaderPage : ContentPage
    {
    }
}
