// Stand-in for Xamarin.Auth: WebAuthenticatorActivity, the sign-in screen. Without a web view it runs the
// authenticator's sign-in (the authorize request and its redirects) as soon as it is created and closes when the
// sign-in ends; as the web view's page events do, the sign-in's steps and its Completed event run on the main thread. A sign-in page that waits for the user (a form) keeps the screen open, titled with the page: the
// user answers it (Answer) or goes back, which cancels the sign-in.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Auth
{
    public class WebAuthenticatorActivity : Activity
    {
        Authenticator authenticator;

        /// <summary>The sign-in that this screen runs; the host may wait for it.</summary>
        public Task SignIn { get; private set; } = Task.CompletedTask;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            authenticator = Authenticator.Take(Intent?.GetStringExtra(Authenticator.KeyExtra));
            if (authenticator == null)
            {
                Finish();
                return;
            }
            Title = authenticator.Title;
            SignIn = RunAsync(() => authenticator.SignInAsync());
        }

        /// <summary>The user answers the page on the screen (for the sign-in form: name "login", the user name).</summary>
        public Task Answer(string name, string value)
        {
            if (!(authenticator is WebRedirectAuthenticator web) || web.Page == null)
                throw new InvalidOperationException("The sign-in screen shows no page that waits for an answer.");
            return SignIn = RunAsync(() => web.SubmitAsync(name, value));
        }

        public override void OnBackPressed()
        {
            authenticator?.OnCancelled();
            base.OnBackPressed();
        }

        async Task RunAsync(Func<Task> step)
        {
            try
            {
                await step();
            }
            catch (Exception ex)
            {
                authenticator.OnError(ex);
            }
            Uri page = (authenticator as WebRedirectAuthenticator)?.Page;
            if (page != null)
                Title = authenticator.Title + ": " + page.GetLeftPart(UriPartial.Path);
            else
                Finish();
        }
    }
}
