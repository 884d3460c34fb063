/*
 * Shows one snackbar at a time over the current activity's content view, colouring its background
 * by severity. A previous snackbar that is still visible is dismissed before the new one is made.
 * Indefinite snackbars get a Dismiss button so the user can close them.
 */
using System;
using Google.Android.Material.Snackbar;
using lordaLix.RT;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lordaLix.Droid.Library.Utils
{
    public class SnackbarHelper
    {
        static readonly Android.Graphics.Color RED = Android.Graphics.Color.ParseColor("#FF4646");
        static readonly Android.Graphics.Color GREEN = Android.Graphics.Color.ParseColor("#ff4caf50");
        static readonly Android.Graphics.Color BLUE = Android.Graphics.Color.ParseColor("#ff2195f3");
        static readonly Android.Graphics.Color ORANGE = Android.Graphics.Color.ParseColor("#ffffc107");
        /// <summary>
        /// Shared by every call; it keeps the latest snackbar so the next Show can dismiss it.
        /// </summary>
        static Snackbar sb = null;

        public SnackbarHelper()
        {

        }

        /// <summary>
        /// Shows the message for the snackbar's long length.
        /// </summary>
        public static void Show(LogSeverity messageType, string message)
        {
            Show(messageType, message, Snackbar.LengthLong);
        }

        public static void Show(LogSeverity messageType, string message, int duration)
        {
            // Any failure, such as having no current activity, is swallowed, and no snackbar
            // appears.
            try
            {
                if (sb != null && sb.IsShown)
                {
                    sb.Dismiss();
                }

                sb = Snackbar.Make(Platform.CurrentActivity.FindViewById(Android.Resource.Id.Content), message, duration);

                // Error and Critical show red and Success shows green; every other severity keeps
                // the default background.
                if (messageType == LogSeverity.Error || messageType == LogSeverity.Critical)
                {
                    sb.View.SetBackgroundColor(RED);
                }
                else if (messageType == LogSeverity.Success)
                {
                    sb.View.SetBackgroundColor(GREEN);
                }

                if (duration == Snackbar.LengthIndefinite)
                {
                    // Without this action, an indefinite snackbar stays until another Show
                    // replaces it.
                    sb.SetAction("Dismiss", (v) =>
                    {
                        if (sb != null && sb.IsShown)
                        {
                            sb.Dismiss();
                        }
                    });
                }

                sb.Show();
            }
            catch (Exception)
            {
            }
        }

    }
}
