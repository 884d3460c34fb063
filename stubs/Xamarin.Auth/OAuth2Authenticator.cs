// Stand-in for Xamarin.Auth: WebRedirectAuthenticator and OAuth2Authenticator (the OAuth 2.0 implicit flow).
// The sign-in requests the authorize URL without following redirects out of the server and stops at the redirect
// to the app's redirect URL, whose #fragment (access_token, token_type, expires_in, state, ...) becomes the
// signed-in Account's properties.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public abstract class WebRedirectAuthenticator : Authenticator
    {
        const int MaxRedirects = 10;
        static CookieContainer cookies = new CookieContainer();

        protected WebRedirectAuthenticator(Uri initialUrl, Uri redirectUrl)
        {
            InitialUrl = initialUrl;
            RedirectUrl = redirectUrl;
        }

        public Uri InitialUrl { get; protected set; }

        public Uri RedirectUrl { get; protected set; }

        public virtual Task<Uri> GetInitialUrlAsync() => Task.FromResult(InitialUrl);

        /// <summary>Called with the query and fragment of the redirect to RedirectUrl.</summary>
        protected abstract void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment);

        public override async Task SignInAsync()
        {
            if (ClearCookiesBeforeLogin)
                cookies = new CookieContainer();
            using (var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies })
            using (var client = new HttpClient(handler))
            {
                Uri url = await GetInitialUrlAsync().ConfigureAwait(false);
                for (int i = 0; i <= MaxRedirects; i++)
                {
                    using (HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false))
                    {
                        int status = (int)response.StatusCode;
                        Uri location = response.Headers.Location;
                        if (status < 300 || status >= 400 || location == null)
                        {
                            OnError($"The sign-in page {url} answered {status} {response.ReasonPhrase} without a redirect to {RedirectUrl}.");
                            return;
                        }
                        url = location.IsAbsoluteUri ? location : new Uri(url, location);
                    }
                    if (IsRedirectUrl(url))
                    {
                        OnRedirectPageLoaded(url, ParseForm(url.Query), ParseForm(url.Fragment));
                        return;
                    }
                }
                OnError($"The sign-in did not reach {RedirectUrl} within {MaxRedirects} redirects.");
            }
        }

        bool IsRedirectUrl(Uri url) =>
            Uri.Compare(url, RedirectUrl, UriComponents.SchemeAndServer | UriComponents.Path, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;

        /// <summary>The name=value pairs of a query ("?...") or fragment ("#...").</summary>
        protected static IDictionary<string, string> ParseForm(string text)
        {
            var values = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(text))
                return values;
            if (text[0] == '?' || text[0] == '#')
                text = text.Substring(1);
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                values[name] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return values;
        }
    }

    public class OAuth2Authenticator : WebRedirectAuthenticator
    {
        readonly string requestState;

        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
            : base(authorizeUrl, redirectUrl)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            requestState = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        public string ClientId { get; private set; }

        public string Scope { get; private set; }

        public Uri AuthorizeUrl { get; private set; }

        /// <summary>The authorize URL with client_id, redirect_uri, response_type=token, scope and state.</summary>
        public override Task<Uri> GetInitialUrlAsync()
        {
            string query = "client_id=" + Uri.EscapeDataString(ClientId ?? string.Empty)
                + "&redirect_uri=" + Uri.EscapeDataString(RedirectUrl.AbsoluteUri)
                + "&response_type=token"
                + "&scope=" + Uri.EscapeDataString(Scope ?? string.Empty)
                + "&state=" + requestState;
            string url = AuthorizeUrl.AbsoluteUri;
            return Task.FromResult(new Uri(url + (string.IsNullOrEmpty(AuthorizeUrl.Query) ? "?" : "&") + query));
        }

        protected override void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            var all = new Dictionary<string, string>(query);
            foreach (KeyValuePair<string, string> kv in fragment)
                all[kv.Key] = kv.Value;

            if (all.TryGetValue("error", out string error))
            {
                OnError(all.TryGetValue("error_description", out string description) ? description : "The sign-in failed: " + error);
                return;
            }
            if (!all.TryGetValue("state", out string state) || state != requestState)
            {
                OnError("The state in the redirect is not the state of the request.");
                return;
            }
            if (!all.ContainsKey("access_token"))
            {
                OnError("The redirect carries no access_token.");
                return;
            }
            OnSucceeded(new Account(string.Empty, all));
        }
    }
}
