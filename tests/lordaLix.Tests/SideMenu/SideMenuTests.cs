/*
 * Tests the side menu by driving the app through the host's Phone with text commands and asserting
 * on the screen text each command returns. Each test first calls SignInAndOpenMenu, which signs in
 * online to a new server entry from a fresh data folder and leaves the side menu open. Only then
 * are the menu's rows, icons and tabs tapped. Files the app hands to a share intent are located
 * with Shared and read straight from disk. The restart and launcher tests reuse one data folder,
 * so what the first run stored is what the second run reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using lordaLix.Host;
using lordaLix.RT;
using lordaLix.Tests.SignIn;
using Xunit;

namespace lordaLix.Tests.SideMenu
{
    /// <summary>The side menu's jobs after an online sign-in, run through the host's Phone against the replacement server.</summary>
    public class SideMenuTests : IClassFixture<ReplacementServer>, IDisposable
    {
        readonly ReplacementServer server;

        public SideMenuTests(ReplacementServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// xUnit disposes the class after each test, so the network variable that SignInPhone.Start
        /// sets is cleared between tests.
        /// </summary>
        public void Dispose() => SignInPhone.Reset();

        /// <summary>Signs in on a new server entry (its Debug switch as given) and opens the side menu.</summary>
        static Phone SignInAndOpenMenu(string data, string baseUrl, bool debug)
        {
            var phone = SignInPhone.Start(data, out _);
            phone.Execute("tap btnNew");
            phone.Execute("type txtName Local");
            phone.Execute("type txtUrl " + baseUrl);
            // Toggled before btnSave, so the entry is saved with Debug on and the sign-in through
            // it runs in debug mode.
            if (debug)
                phone.Execute("toggle swtDebug");
            phone.Execute("tap btnSave");
            // Tapping the first, and only, server entry is what signs in; the menu command then
            // opens the side menu over the start page.
            phone.Execute("pick 1");
            phone.Execute("menu");
            return phone;
        }

        static string Shared(string screen) => Regex.Match(screen, "stream content://[^/]+/root([^\\s)]+)").Groups[1].Value;

        [Fact]
        public void Favourites_StarTwoUnstarOne_ListOpensThePageMenuTabReturns_KeptAcrossRestart()
        {
            string data = SignInPhone.NewDataDir();
            var phone = SignInAndOpenMenu(data, server.BaseUrl, false);

            // Starring rows 1 and 3 and then unstarring row 1 leaves only row 3, Order Entry,
            // which is why the favourites list shows 1 row.
            phone.Execute("tap 1:favImg");
            phone.Execute("tap 3:favImg");
            phone.Execute("tap 1:favImg");
            string favourites = phone.Execute("tap FavouriteIcon");
            string page = phone.Execute("pick FavouritesItemList 1");
            phone.Execute("menu");
            string menu = phone.Execute("tap MenuIcon");
            // A second start on the same data folder stands for a restart, so the favourite found
            // afterwards must come from stored data.
            var again = SignInPhone.Start(data, out _);
            again.Execute("menu");
            string restarted = again.Execute("tap FavouriteIcon");

            Assert.Contains("[FavouritesItemList] list, 1 rows", favourites);
            Assert.Contains("1. label \"Order Entry\"  [favImg] image \"fav.png\"", favourites);
            Assert.Contains("(page script: anywhere.callbackFromNative({\"CallbackId\":\"HAMITEMCLICK\",\"Status\":9,\"StatusName\":\"MenuItemClick\",\"Data\":{\"menuaction\":\"featured\",\"data\":{\"nodeid\":201,\"usergroup\":\"ORDERENTRY\"", page);
            Assert.Contains("[MenuSelection] label \"Menu\"", menu);
            // Going back to the menu tab must hide the favourites selection marker.
            Assert.DoesNotContain("FavSelection", menu);
            Assert.Contains("[activityList] list, 4 rows", menu);
            Assert.Contains("[FavouriteIcon] label \"icon:Star\"", menu);
            Assert.Contains("[FavouritesItemList] list, 1 rows", restarted);
            Assert.Contains("1. label \"Order Entry\"", restarted);
        }

        [Fact]
        public void Shortcut_OfAFavourite_OpensItsActivityPage()
        {
            var phone = SignInAndOpenMenu(SignInPhone.NewDataDir(), server.BaseUrl, false);
            // Row 3 is Order Entry, an online activity, so its shortcut opens a page from the
            // server.
            phone.Execute("tap 3:favImg");

            string listed = phone.Execute("shortcut");
            string opened = phone.Execute("shortcut 1");

            Assert.Contains("(shortcut 1: Order Entry -> android.intent.action.VIEW content:////actions//ORDERS~ORDERENTRY~ORDERENTRY_UI~False)", listed);
            Assert.Contains("[browser] web view \"" + server.BaseUrl + "/sencha/index.html?debug=False&r_tid=T100#page/ORDERS/ORDERENTRY/ORDERENTRY_UI\"", opened);
        }

        [Fact]
        public void Shortcut_OfAnOfflineFavourite_OpensItsOfflinePage()
        {
            var phone = SignInAndOpenMenu(SignInPhone.NewDataDir(), server.BaseUrl, false);
            phone.Execute("tap 4:favImg");

            string opened = phone.Execute("shortcut 1");

            Assert.Matches("\\[browser\\] web view \"file://.*/VISITS/index\\.html\\?debug=False&r_tid=T100#page/VISITS/VISITOFFLINE/VISITOFFLINE_UI\"\n", opened);
        }

        [Fact]
        public void Shortcut_KeptByTheLauncher_StartsTheAppAndOpensItsPageAtTheSignIn()
        {
            string data = SignInPhone.NewDataDir();
            SignInAndOpenMenu(data, server.BaseUrl, false).Execute("tap 3:favImg");
            // A new process: nothing the earlier run set is there.
            lordaLix.Droid.MainActivity.bMainActivityStarted = false;
            AppManager.IsMasterPageLoaded = false;
            AppManager.SetTimber(null);
            lordaLix.UI.App.SenchaQuery_Params = "?";

            // Started again on the data folder that holds the row 3 favourite, with the extra
            // argument 1; the expected screen is that favourite's Order Entry page.
            string screen = new Phone().Start(data, typeof(lordaLix.Droid.SplashActivity).Assembly, 1);

            Assert.Contains("[browser] web view \"" + server.BaseUrl + "/sencha/index.html?debug=False&r_tid=T100#page/ORDERS/ORDERENTRY/ORDERENTRY_UI\"", screen);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DebugPage_ShowsTheServiceCallsMadeWithDebugOn(bool debug)
        {
            var phone = SignInAndOpenMenu(SignInPhone.NewDataDir(), server.BaseUrl, debug);

            string screen = phone.Execute("tap DebugIcon");

            // With Debug on, the init service call visit_appinit is recorded and shown with its
            // request and response. With Debug off, the picker stays empty.
            if (debug)
            {
                Assert.Contains("[tasks] picker \"visit_appinit\" of visit_appinit\n", screen);
                Assert.Contains("\\\"role\\\": \\\"FIELDAGENT\\\"", screen);
                Assert.Contains("[Response] editor \"{\"requestid\":", screen);
                Assert.Contains("\"status\":\"service_success\"", screen);
            }
            else
                Assert.Contains("[tasks] picker \"\" of \n", screen);
        }

        [Fact]
        public void RecordDatabase_SecondTapMailsTheCallsRecordedInBetween()
        {
            var phone = SignInAndOpenMenu(SignInPhone.NewDataDir(), server.BaseUrl, true);

            // The first tap starts recording. Logging out and signing in again makes service
            // calls, and the second tap mails what was recorded.
            phone.Execute("tap DebugRecordImg");
            phone.Execute("tap Logout");
            phone.Execute("answer Yes");
            phone.Execute("type login asha");
            phone.Execute("menu");
            string mailed = phone.Execute("tap DebugRecordImg");

            string file = Shared(mailed);
            Assert.EndsWith("/Documents/Databases/lordaLix.db3", file);
            // The mailed database is opened directly, to prove it holds at least one visit_ call
            // with a successful response.
            using var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + file);
            connection.Open();
            using var command = new Mono.Data.Sqlite.SqliteCommand("SELECT task, response FROM task_details", connection);
            using var reader = command.ExecuteReader();
            Assert.True(reader.Read());
            Assert.StartsWith("visit_", reader.GetString(0));
            Assert.Contains("\"status\":\"service_success\"", reader.GetString(1));
        }

        [Fact]
        public void MailDebugLog_SharesTheApplicationLog()
        {
            var phone = SignInAndOpenMenu(SignInPhone.NewDataDir(), server.BaseUrl, true);

            // Tapping the settings row shares the application log through a SEND intent for any
            // type.
            string screen = phone.Execute("tap SettingsStack");

            Assert.Contains("-> android.intent.action.SEND */* stream ", screen);
            Assert.EndsWith("/Library/application.txt", Shared(screen));
            Assert.Contains("[DBG]", File.ReadAllText(Shared(screen)));
        }

        [Fact]
        public void UploadTraces_ServerTraceOn_SendsTheLogToTheFileServiceAndSaysSo()
        {
            // A server of its own that turns ServerTrace on in discovery.json, disposed at the end
            // of the test by using.
            using var traced = ReplacementServer.With((file, json) =>
            {
                if (file == "discovery.json")
                    json["ServerTrace"] = true;
            });
            var phone = SignInAndOpenMenu(SignInPhone.NewDataDir(), traced.BaseUrl, true);

            string screen = phone.Execute("tap UploadStack");

            Assert.Contains("(snackbar: Trace files uploaded to Unify_Traces folder in server successfully)", screen);
            // The request log proves the trace was actually posted to the file service, not only
            // announced in the snackbar.
            Assert.Contains(traced.Requests, r => r.StartsWith("POST /fileservice/files?relPath=Unify_Traces&fileName=debug.txt&extension=.txt -> 200"));
        }
    }
}
