using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// Drawing surface over a screenshot; the platform renderer builds and runs all of it.
    /// </summary>
    public class ThumbItView : View
    {
    }
}
