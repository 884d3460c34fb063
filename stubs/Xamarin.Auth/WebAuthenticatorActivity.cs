// Stand-in for Xamarin.Auth: WebAuthenticatorActivity, the sign-in screen. Without a web view it runs the
// authenticator's sign-in (the authorize request and its redirect) as soon as it is created, then closes.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Auth
{
    public class WebAuthenticatorActivity : Activity
    {
        /// <summary>The sign-in that this screen runs; the host may wait for it.</summary>
        public Task SignIn { get; private set; } = Task.CompletedTask;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Authenticator authenticator = Authenticator.Take(Intent?.GetStringExtra(Authenticator.KeyExtra));
            if (authenticator == null)
            {
                Finish();
                return;
            }
            SignIn = RunAsync(authenticator);
        }

        async Task RunAsync(Authenticator authenticator)
        {
            try
            {
                await authenticator.SignInAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                authenticator.OnError(ex);
            }
            finally
            {
                Finish();
            }
        }
    }
}
