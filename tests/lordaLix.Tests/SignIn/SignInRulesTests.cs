/*
 * Each test starts a server process on edited data, plus one or more phones, and checks how
 * sign-in reacts to missing or refused parts of the server's answers and to an expired token.
 * Edits are applied to the JSON of users.json or menus.json through ReplacementServer.With before
 * the server starts. The servers live in using blocks, so each is killed when its case ends.
 * Dispose clears the network variable.
 */
using System;
using System.Linq;
using System.Threading;
using lordaLix.RT;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lordaLix.Tests.SignIn
{
    /// <summary>
    /// The rules under the sign-in: the allowed-contexts and menu answers with a mandatory part missing, and a token
    /// that has expired being refreshed. Each case runs its own server (killed at the end of the case).
    /// </summary>
    public class SignInRulesTests : IDisposable
    {
        public void Dispose() => SignInPhone.Reset();

        /// <summary>
        /// Finds the user object by name in the users array; First throws if none matches.
        /// </summary>
        static JObject User(JObject users, string name) => users["users"].OfType<JObject>().First(u => (string)u["name"] == name);

        [Theory]
        [InlineData("userdef")]
        [InlineData("userpref")]
        public void AllowedContexts_MandatoryPartMissing_SignInLeavesTheMenuEmpty(string part)
        {
            // The part is removed from the user's entry in users.json. The test expects an empty
            // menu, a logged error and no menu request at all.
            using (var server = ReplacementServer.With((file, json) => { if (file == "users.json") User(json, "asha").Remove(part); }))
            {
                var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
                SignInPhone.AddServerAndTap(phone, server.BaseUrl);

                string menu = phone.Execute("menu");

                Assert.Contains("[activityList] list, 0 rows", menu);
                Assert.Contains(phone.Log, l => l.Contains("Invalid Response - User Defaults Not Returned."));
                Assert.DoesNotContain(server.Requests, r => r.Contains("/vwsecurityapi/me/menu"));
            }
        }

        /// <summary>
        /// Rows give the activity to break, the field removed from it, and the labels expected
        /// before the offline entry. Breaking VISITLOG still shows one earlier activity; breaking
        /// VISITPLAN shows none.
        /// </summary>
        [Theory]
        [InlineData("VISITLOG", "actid", new[] { "Visit Plan" })]
        [InlineData("VISITPLAN", "actdesc", new string[0])]
        public void Menu_ActivityMissingARequiredPart_ParsingStopsAtThatActivity(string activity, string part, string[] shown)
        {
            using (var server = ReplacementServer.With((file, json) =>
            {
                if (file == "menus.json")
                    json.SelectTokens("$.menus[*].component[*].activity[*]").OfType<JObject>().First(a => (string)a["actid"] == activity).Remove(part);
            }))
            {
                var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
                SignInPhone.AddServerAndTap(phone, server.BaseUrl);

                string menu = phone.Execute("menu");

                // The offline app's menu (fetched after the online one) follows what was parsed.
                Assert.Contains("[activityList] list, " + (shown.Length + 1) + " rows", menu);
                // Rows are numbered from 1 and the offline entry follows the parsed ones. With one
                // label shown, "Visit Plan" is row 1 and the offline entry is row 2.
                for (int i = 0; i < shown.Length; i++)
                    Assert.Contains((i + 1) + ". label \"" + shown[i] + "\"", menu);
                Assert.Contains((shown.Length + 1) + ". label \"Visits Offline\"", menu);
            }
        }

        [Fact]
        public void Menu_RefusedThenAValidAnswerWithoutCode_ShowsItsMenu()
        {
            // The user's oid is changed in users.json. This test only checks that the first phone
            // requested the menu. That server is killed before the second phone starts on a server
            // with unchanged data.
            using (var refusing = ReplacementServer.With((file, json) => { if (file == "users.json") ((JObject)User(json, "asha")["userdef"])["oid"] = "9"; }))
            {
                var refused = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
                SignInPhone.AddServerAndTap(refused, refusing.BaseUrl);
                Assert.Contains(refusing.Requests, r => r.Contains("/vwsecurityapi/me/menu"));
            }
            using (var server = new ReplacementServer())
            {
                var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
                SignInPhone.AddServerAndTap(phone, server.BaseUrl);

                Assert.DoesNotContain("[activityList] list, 0 rows", phone.Execute("menu"));
            }
        }

        [Fact]
        public void Restart_StoredTokenExpired_IsRefreshedWithTheSignInCookiesAndTheNewTokenIsAccepted()
        {
            // The empty edit still copies the data. --token-lifetime 4 makes tokens expire after 4
            // seconds, which the 4.5-second sleep outlasts.
            using (var server = ReplacementServer.With((file, json) => { }, "--token-lifetime", "4"))
            {
                string data = SignInPhone.NewDataDir();
                var phone = SignInPhone.Start(data, out _);
                SignInPhone.AddServerAndTap(phone, server.BaseUrl);
                string oldToken = AppManager.KeyStoreManager.Get_AccountInfo("AccessToken");
                Thread.Sleep(4500);
                Assert.True(AppManager.IsTokenExpired());

                // A second start on the same data folder is a restart with the stored, expired
                // token.
                SignInPhone.Start(data, out string screen);

                string newToken = AppManager.KeyStoreManager.Get_AccountInfo("AccessToken");
                Assert.Contains("[VWWebPage]", screen);
                // There are two authorize redirects: one at the first sign-in and one for the
                // refresh at restart.
                Assert.Equal(2, server.Requests.Count(r => r.Contains("/connect/authorize") && r.EndsWith("-> 302")));
                Assert.NotEqual(oldToken, newToken);
                Assert.False(AppManager.IsTokenExpired());
            }
        }
    }
}
