// Stand-in for Xamarin.Auth: WebRedirectAuthenticator and OAuth2Authenticator (the OAuth 2.0 implicit flow).
// The sign-in requests the authorize URL without following redirects out of the server and stops at the redirect
// to the app's redirect URL, whose #fragment (access_token, token_type, expires_in, state, ...) becomes the
// signed-in Account's properties. The cookies are the web view's (CookieManager): sent with each request, set from
// each answer, and cleared before a sign-in with ClearCookiesBeforeLogin. A page that answers without a redirect (a sign-in form) stays on the screen
// (Page) until the user answers it (Submit) or goes back.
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

        /// <summary>The page on the screen that waits for the user (a sign-in form), or null.</summary>
        public Uri Page { get; private set; }

        public override async Task SignInAsync()
        {
            if (ClearCookiesBeforeLogin)
                global::Android.Webkit.CookieManager.Instance.RemoveAllCookie();
            await LoadAsync(await GetInitialUrlAsync());
        }

        /// <summary>Answers the page on the screen: sends its form (the page's own fields and name=value) back to it.</summary>
        public Task SubmitAsync(string name, string value)
        {
            Uri page = Page ?? throw new InvalidOperationException("No sign-in page is waiting for an answer.");
            Page = null;
            return LoadAsync(new Uri(page.GetLeftPart(UriPartial.Path) + (string.IsNullOrEmpty(page.Query) ? "?" : page.Query + "&") + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? string.Empty)));
        }

        async Task LoadAsync(Uri url)
        {
            using (var handler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false })
            using (var client = new HttpClient(handler))
            {
                for (int i = 0; i <= MaxRedirects; i++)
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    string cookie = global::Android.Webkit.CookieManager.Instance.GetCookie(url.AbsoluteUri);
                    if (!string.IsNullOrEmpty(cookie))
                        request.Headers.TryAddWithoutValidation("Cookie", cookie);
                    using (HttpResponseMessage response = await client.SendAsync(request))
                    {
                        if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                            foreach (string c in setCookies)
                                global::Android.Webkit.CookieManager.Instance.SetCookie(url.AbsoluteUri, c);
                        int status = (int)response.StatusCode;
                        Uri location = response.Headers.Location;
                        if (status == 200 && location == null && (response.Content.Headers.ContentType?.MediaType ?? "") == "text/html")
                        {
                            Page = url;
                            return;
                        }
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
