/*
 * An OAuth2Authenticator extension that keeps cookies before login and starts the authenticator's
 * login UI from the current activity.
 */
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Essentials;

namespace lordaLix.Droid
{
    public static class VWOAuth2AuthenticatorRefresh 
    {    
        public async static Task RequestRefreshTokenAsync(this OAuth2Authenticator authenticator, string refreshToken)
        {
            authenticator.ClearCookiesBeforeLogin = false;
            Platform.CurrentActivity.StartActivity(authenticator.GetUI(Platform.CurrentActivity));
        }
    }
}
