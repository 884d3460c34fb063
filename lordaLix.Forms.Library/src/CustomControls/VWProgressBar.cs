using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Progress bar whose ProgressColor (the ProgressBar's own property) the renderer applies as a tint.
    /// </summary>
    public class VWProgressBar : ProgressBar
    {
    }
}
