using System;
using Xamarin.Auth;

namespace lordaLix.Droid
{
    /// <summary>
    /// The app's OAuth2 sign-in (implicit flow): Xamarin.Auth's authenticator with the screen
    /// orientation the sign-in screen keeps, and the event raised when the user picks the server
    /// list from the sign-in screen's menu.
    /// </summary>
    public class VWOAuth2Authenticator : OAuth2Authenticator
    {
        /// <summary>
        /// Raised when the sign-in screen's menu item is selected; DSActivityHelper then goes back
        /// to the server list.
        /// </summary>
        public event EventHandler OnMISelected;

        /// <summary>
        /// MainActivity.ScreenOrientations at the time sign-in started.
        /// </summary>
        public int ScreenOrientation { get; private set; }

        public VWOAuth2Authenticator(int screenOrientation, string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
            : base(clientId, scope, authorizeUrl, redirectUrl)
        {
            ScreenOrientation = screenOrientation;
        }

        /// <summary>
        /// Called by the sign-in screen when its menu item is selected.
        /// </summary>
        public void OnMenuItemSelected()
        {
            OnMISelected?.Invoke(this, EventArgs.Empty);
        }
    }
}
