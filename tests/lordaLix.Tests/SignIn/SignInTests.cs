/*
 * Tests signing in, through the host's Phone, against one server shared by the class. Each test
 * starts a phone on a fresh data folder with SignInPhone.Start, adds a server entry and taps it,
 * then asserts on the returned screen text. Tests that need a different configuration start their
 * own server with ReplacementServer.With, which edits a served JSON file such as discovery.json or
 * menus.json, and dispose it when they finish. The restart and offline tests start a second phone
 * on the same data folder, so they depend on what the first sign-in stored.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using lordaLix.RT;
using Xunit;

namespace lordaLix.Tests.SignIn
{
    /// <summary>
    /// Jobs 1-3 of the sign-in, run through the host's Phone against the replacement server (one server process for
    /// the class, killed at its end).
    /// </summary>
    public class SignInTests : IClassFixture<ReplacementServer>, IDisposable
    {
        readonly ReplacementServer server;

        public SignInTests(ReplacementServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Clears the network variable after each test, so a test that started offline leaves
        /// nothing behind.
        /// </summary>
        public void Dispose() => SignInPhone.Reset();

        [Fact]
        public void Online_TapServer_ShowsSenchaPageAndSideMenuOfTheUsersRole()
        {
            var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);

            string main = SignInPhone.AddServerAndTap(phone, server.BaseUrl);
            string menu = phone.Execute("menu");

            Assert.Contains("[browser] web view \"" + server.BaseUrl + "/sencha/index.html?debug=False&r_tid=T100#page/VISITS/VISITPLAN/VISITPLAN_UI\"", main);
            Assert.Contains("[lblDisplayName] label \"Asha Rao\"", menu);
            Assert.Contains("[lblDescription] label \"Field Agent\"", menu);
            Assert.Contains("[activityList] list, 4 rows", menu);
            Assert.Contains("1. label \"Visit Plan\"", menu);
            Assert.Contains("3. label \"Order Entry\"", menu);
            Assert.Contains("4. label \"Visits Offline\"", menu);
        }

        [Theory]
        [InlineData("unreachable", "Connection refused")]
        [InlineData("not whitelisted", "URL loading failed. Not Whitelisted")]
        public void Online_ServerNotUsable_StaysOnServerListWithTheAppsMessage(string kind, string message)
        {
            ReplacementServer other = null;
            string baseUrl;
            // Both cases must leave the phone on the server list with the app's message and with
            // no account signed in.
            if (kind == "unreachable")
            {
                // Port 0 lets the system pick a free port. Stopping the listener leaves an address
                // that nothing serves, so connecting to it is refused.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                baseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            else
            {
                // A whitelist holding only another host puts the server's own URLs outside it.
                other = ReplacementServer.With((file, json) =>
                {
                    if (file == "discovery.json")
                        json["Whitelist"] = new Newtonsoft.Json.Linq.JArray("https://sso.elsewhere.example");
                });
                baseUrl = other.BaseUrl;
            }
            try
            {
                var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);

                string screen = SignInPhone.AddServerAndTap(phone, baseUrl);

                Assert.Contains("[ServerListPage]", screen);
                Assert.Contains("(snackbar: " + message, screen);
                // With no OAuth account set, the sign-in never completed.
                Assert.Null(AppManager.GetAppManager().OAuthAccount);
            }
            finally
            {
                // Only the whitelist case created a server, so the null check covers the
                // unreachable case.
                other?.Dispose();
            }
        }

        [Fact]
        public void Online_ServerNotUsableWithOneInitComponent_TappedAgainGivesTheSameMessage()
        {
            using (var other = ReplacementServer.With((file, json) =>
            {
                if (file == "discovery.json")
                {
                    json["Whitelist"] = new Newtonsoft.Json.Linq.JArray("https://sso.elsewhere.example");
                    // With an init component and service also configured, a second tap on the
                    // entry must still fail with the same whitelist message.
                    json["InitComponent"] = "VISITS";
                    json["InitService"] = "visit_appinit";
                }
            }))
            {
                var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
                SignInPhone.AddServerAndTap(phone, other.BaseUrl);

                string again = phone.Execute("pick 1");

                Assert.Contains("(snackbar: URL loading failed. Not Whitelisted", again);
            }
        }

        [Fact]
        public void Online_DefaultActivityIsOffline_OpensItFromTheDownloadedOfflineApp()
        {
            using (var other = ReplacementServer.With((file, json) =>
            {
                // For the field agent role, isdefault is true only on the VISITOFFLINE activity
                // and false on every other one, so the offline activity becomes the start page.
                if (file == "menus.json")
                    foreach (var activity in json.SelectTokens("menus[?(@.role == 'FIELDAGENT')].component[*].activity[*]"))
                        activity["isdefault"] = (string)activity["actid"] == "VISITOFFLINE";
            }))
            {
                var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);

                string screen = SignInPhone.AddServerAndTap(phone, other.BaseUrl);

                Assert.Matches("\\[browser\\] web view \"file://.*/VISITS/index\\.html\\?debug=False&r_tid=T100#page/VISITS/VISITOFFLINE/VISITOFFLINE_UI\"\n", screen);
            }
        }

        [Fact]
        public void DeepLink_AddsItsServerOnlyWhenTheUserConfirms()
        {
            var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);

            // The deep link carries a name and URL; the app asks before adding anything.
            string asked = phone.Execute("link android-app://com.norvano.droid.unify/open?name=Work&url=" + server.BaseUrl);
            // Answering No must leave the server list empty; the same link is then sent again and
            // accepted.
            string refused = phone.Execute("answer No");
            phone.Execute("link android-app://com.norvano.droid.unify/open?name=Work&url=" + server.BaseUrl);
            string added = phone.Execute("answer Yes");

            Assert.Contains("<alert> \"Add Server\" \"Add the server Work (" + server.BaseUrl + ") and sign in to it?\"", asked);
            Assert.Contains("[lstServerList] list, 0 rows", refused);
            Assert.Contains("[browser] web view \"" + server.BaseUrl + "/sencha/index.html?debug=False&r_tid=T100#page/VISITS/VISITPLAN/VISITPLAN_UI\"", added);
        }

        [Fact]
        public void Restart_StoredSignInValid_SignsInAgainWithoutTheSignInService()
        {
            string data = SignInPhone.NewDataDir();
            var phone = SignInPhone.Start(data, out _);
            SignInPhone.AddServerAndTap(phone, server.BaseUrl);
            // Authorization requests counted before the restart; an unchanged count afterwards
            // shows the stored sign-in was reused.
            int authorizations = server.Requests.Count(r => r.Contains("/connect/authorize"));

            SignInPhone.Start(data, out string screen);

            Assert.Contains("[browser] web view \"" + server.BaseUrl + "/sencha/index.html?debug=False&r_tid=T100#page/VISITS/VISITPLAN/VISITPLAN_UI\"", screen);
            Assert.Equal(authorizations, server.Requests.Count(r => r.Contains("/connect/authorize")));
            Assert.False(AppManager.IsTokenExpired());
        }

        [Fact]
        public void Offline_LastStoredLogin_OpensStoredOfflineMenuAndTheDownloadedOfflinePage()
        {
            string data = SignInPhone.NewDataDir();
            var phone = SignInPhone.Start(data, out _);
            SignInPhone.AddServerAndTap(phone, server.BaseUrl);
            // Requests counted before the offline start; an unchanged count shows that start made
            // no server calls.
            int requests = server.Requests.Count;

            var offline = SignInPhone.Start(data, out string screen, network: false);
            string menu = offline.Execute("menu");
            string visits = offline.Execute("pick 1");

            // Offline, the start page is the downloaded page with an empty query, without the
            // debug and r_tid parameters an online sign-in adds.
            Assert.Matches("\\[browser\\] web view \"file://.*/VISITS/index\\.html\\?\"\n", screen);
            Assert.Matches("\\[browser\\] web view \"file://.*/VISITS/index\\.html\\?#page/VISITS/VISITOFFLINE/VISITOFFLINE_UI\"\n", visits);
            Assert.Contains("[lblDescription] label \"Field Agent\"", menu);
            Assert.Contains("[activityList] list, 1 rows", menu);
            Assert.Contains("1. label \"Visits Offline\"", menu);
            Assert.False(AppManager.IsOnlineLogin);
            Assert.Equal(requests, server.Requests.Count);
        }

        [Fact]
        public void Online_PageOutsideTheWhitelist_IsRefusedAndNotLoaded()
        {
            using (var other = ReplacementServer.With((file, json) =>
            {
                if (file == "discovery.json")
                    json["SenchaURL"] = "http://example.invalid/";
            }))
            {
                var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);

                string screen = SignInPhone.AddServerAndTap(phone, other.BaseUrl);

                Assert.Contains("[browser] web view \"http://example.invalid/?debug=False&r_tid=T100#page/VISITS/VISITPLAN/VISITPLAN_UI\" (not loaded)", screen);
            }
        }

        [Fact]
        public void Offline_NoLoginHistory_ShowsTheAppsMessage()
        {
            // A fresh data folder with the network down has no earlier login to fall back on.
            var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _, network: false);

            string screen = SignInPhone.AddServerAndTap(phone, server.BaseUrl);

            Assert.Contains("<alert> \"Warning!!!\" \"No Login History Exists! Please Login Online.\"", screen);
            Assert.Contains("[ServerListPage]", screen);
        }

        [Fact]
        public void Offline_TapAnotherServer_SignsInToTheTappedOne()
        {
            // A server of its own: the logout signs the user out there.
            using (var own = new ReplacementServer())
            {
                var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
                SignInPhone.AddServerAndTap(phone, own.BaseUrl);
                phone.Execute("menu");
                phone.Execute("tap Logout");
                phone.Execute("answer Yes");
                // Back returns to the server list, where a second entry is added under a path of
                // the same server.
                phone.Execute("back");
                phone.Execute("tap btnNew");
                phone.Execute("type txtName Other");
                phone.Execute("type txtUrl " + own.BaseUrl + "/other");
                phone.Execute("tap btnSave");
                // The network is switched off only after both entries exist, so tapping the second
                // one tries an offline sign-in that has no login history.
                phone.Execute("network off");

                string screen = phone.Execute("pick 2");

                Assert.Contains("<alert> \"Warning!!!\" \"No Login History Exists! Please Login Online.\"", screen);
            }
        }
    }
}
