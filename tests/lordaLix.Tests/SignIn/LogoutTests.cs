/*
 * Drives a logout through the host's Phone against one server process shared by the class, and
 * checks both the screens and the server's side. After sign-in the token is read from the key
 * store and sent directly to the allowed-contexts endpoint. It is sent before and after the
 * logout, and the responses must be OK, then Unauthorized. Dispose clears the network variable
 * that SignInPhone.Start sets.
 */
using System;
using System.Net;
using System.Net.Http;
using lordaLix.RT;
using Xunit;

namespace lordaLix.Tests.SignIn
{
    /// <summary>Job 4, log out from the side menu, against a server of its own (a logout signs the user out there).</summary>
    public class LogoutTests : IClassFixture<ReplacementServer>, IDisposable
    {
        readonly ReplacementServer server;

        public LogoutTests(ReplacementServer server)
        {
            this.server = server;
        }

        public void Dispose() => SignInPhone.Reset();

        /// <summary>
        /// Sends a GET with the given bearer token outside the app and returns only the status
        /// code, blocking on the asynchronous send.
        /// </summary>
        HttpStatusCode AllowedContexts(string token)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, server.BaseUrl + "/vwsecurityapi/me/allowedcontexts?LanguageId=1");
                request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
                return client.SendAsync(request).GetAwaiter().GetResult().StatusCode;
            }
        }

        [Fact]
        public void Logout_FromSideMenu_AsksThenLeavesForServerListAndTheOldTokenIsRefused()
        {
            var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
            SignInPhone.AddServerAndTap(phone, server.BaseUrl);
            string token = AppManager.KeyStoreManager.Get_AccountInfo("AccessToken");
            Assert.Equal(HttpStatusCode.OK, AllowedContexts(token));
            // The side menu has to be open before Logout can be tapped.
            phone.Execute("menu");

            string asked = phone.Execute("tap Logout");
            string signIn = phone.Execute("answer Yes");
            // Confirming shows the sign-in page; going back from it leads to the server list.
            string list = phone.Execute("back");

            Assert.Contains("<action sheet> \"Do You Want To Logout\"  answer: Yes | No", asked);
            Assert.Contains("[WebAuthenticatorActivity]", signIn);
            Assert.Contains("[ServerListPage]", list);
            Assert.Equal(HttpStatusCode.Unauthorized, AllowedContexts(token));
            // The token is also cleared from the app's key store, not only refused by the server.
            Assert.True(string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")));
        }
    }
}
