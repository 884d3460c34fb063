/*
 * Label that sets bottom vertical text alignment in its constructor, which callers can override.
 */
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class VWLabel : Label
    {
        public VWLabel()
        {
            VerticalTextAlignment = TextAlignment.End;
        }
    }
}
