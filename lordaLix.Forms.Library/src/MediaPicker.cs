/*
 * Contains only a public parameterless constructor and has no state or behaviour of its own.
 */
using Xamarin.Forms;
using lordaLix.RT;

namespace lordaLix.Forms.Library
{
    public class MediaPicker
    {
        public MediaPicker(){}
    }
}
