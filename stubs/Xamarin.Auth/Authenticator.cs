// Stand-in for Xamarin.Auth: Authenticator, its event arguments, and GetUI, whose intent starts
// WebAuthenticatorActivity, the sign-in screen that runs the authenticator's sign-in.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Auth
{
    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        /// <summary>True when the user signed in; false when the sign-in was cancelled.</summary>
        public bool IsAuthenticated => Account != null;

        public Account Account { get; private set; }
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message)
        {
            Message = message;
        }

        public AuthenticatorErrorEventArgs(Exception exception)
        {
            Message = exception?.Message;
            Exception = exception;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    public abstract class Authenticator
    {
        internal const string KeyExtra = "xamarin.auth.authenticator";
        static readonly ConcurrentDictionary<string, Authenticator> pending = new ConcurrentDictionary<string, Authenticator>();

        public string Title { get; set; } = "Authenticate";

        public bool ClearCookiesBeforeLogin { get; set; } = true;

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        /// <summary>The sign-in itself, run by the sign-in screen.</summary>
        public abstract Task SignInAsync();

        /// <summary>An intent for the sign-in screen (WebAuthenticatorActivity), which runs this authenticator.</summary>
        public Intent GetUI(Context context)
        {
            string key = Guid.NewGuid().ToString("N");
            pending[key] = this;
            return new Intent(context, typeof(WebAuthenticatorActivity)).PutExtra(KeyExtra, key);
        }

        /// <summary>The authenticator that GetUI handed to the screen with this key, taken off the list.</summary>
        internal static Authenticator Take(string key) =>
            key != null && pending.TryRemove(key, out Authenticator authenticator) ? authenticator : null;

        public virtual void OnSucceeded(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));

        public virtual void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));

        public virtual void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));

        public virtual void OnError(Exception exception) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(exception));
    }
}
