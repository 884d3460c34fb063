/*
 * Covers push messages, the notification channel, the alarms set when the app is swiped away, the
 * crash log upload, passcode resume and the notification plugin's badge actions. Each test starts
 * a Phone on a data directory and signs in against its own ReplacementServer. Server() makes that
 * server and records it so Dispose can close every one. SignedIn starts the phone and taps the
 * server in. Dispose also resets SignInPhone and clears LORDALIX_PASSCODE, so nothing one test
 * sets carries into the next. Tests drive the phone with text commands through Execute and assert
 * on the screen text each command returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.Tests.SignIn;
using lordaLix.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lordaLix.Tests.Notifications
{
    /// <summary>
    /// The app's background jobs (push messages, resource strings, alarms, crash logs, device passcode) and the
    /// notification service's badge and plugin actions, each from the program's start through the host's Phone against
    /// a replacement server of its own (the server keeps what the app marks read or deletes).
    /// </summary>
    public class BackgroundJobsTests : IDisposable
    {
        /// <summary>
        /// Push payload whose tp block gives cmp, act and ui; tapping it is expected to open
        /// #page/VISITS/VISITLOG/VISITLOG_UI. Its messageno 1001 is the id that "tap notification
        /// 1001" refers to.
        /// </summary>
        const string Visit = "{\"notification\":{\"title\":\"New visit\",\"body\":\"A visit was added.\"},\"user\":\"asha\",\"tp\":{\"cmp\":\"VISITS\",\"act\":\"VISITLOG\",\"ui\":\"VISITLOG_UI\"},\"messageno\":\"1001\"}";
        /// <summary>
        /// Push payload whose target the signed-in role is expected not to be allowed to open,
        /// which leads to the switch-context sheet; it is tapped as notification 2001.
        /// </summary>
        const string Approval = "{\"notification\":{\"title\":\"Approval pending\",\"body\":\"Order 4712 waits.\",\"click_action\":\"APPROVAL\"},\"user\":\"asha\",\"tp\":{\"cmp\":\"APPROVALS\",\"act\":\"APPROVEORD\",\"ui\":\"APPROVEORD_UI\"},\"messageno\":\"2001\"}";

        /// <summary>
        /// Every server made by Server(), kept so Dispose can dispose each of them after the test.
        /// </summary>
        readonly List<ReplacementServer> servers = new List<ReplacementServer>();

        ReplacementServer Server(bool secure = false)
        {
            // The callback edits each JSON file the server serves, but it changes only
            // discovery.json, where Secure takes the argument; the passcode test needs it true.
            var server = ReplacementServer.With((file, json) =>
            {
                if (file == "discovery.json")
                    json["Secure"] = secure;
            });
            servers.Add(server);
            return server;
        }

        static string SignedIn(ReplacementServer server, out Host.Phone phone, string data = null)
        {
            // A null data argument means a fresh data directory; passing an earlier directory lets
            // a later start see what the first one stored.
            phone = SignInPhone.Start(data ?? SignInPhone.NewDataDir(), out _);
            // Returns the screen text after the server is added and tapped.
            return SignInPhone.AddServerAndTap(phone, server.BaseUrl);
        }

        public void Dispose()
        {
            SignInPhone.Reset();
            Environment.SetEnvironmentVariable("LORDALIX_PASSCODE", null);
            foreach (var server in servers)
                server.Dispose();
        }

        [Fact]
        public void Push_TappedWhileSignedIn_OpensTheTargetUiInTheWebPage()
        {
            SignedIn(Server(), out var phone);

            // The push result shows the posted system notification, and the tap result shows the
            // web page URL it opened.
            string posted = phone.Execute("push " + Visit);
            string tapped = phone.Execute("tap notification 1001");

            Assert.Contains("(notification 1001: New visit - A visit was added.)", posted);
            Assert.Contains("#page/VISITS/VISITLOG/VISITLOG_UI\"", tapped);
        }

        [Fact]
        public void Push_ForATargetTheRoleMayNotOpen_AsksToSwitchContext()
        {
            SignedIn(Server(), out var phone);
            phone.Execute("push " + Approval);

            string asked = phone.Execute("tap notification 2001");
            string switched = phone.Execute("answer Yes");

            // The sheet text is matched exactly, including the two answers it offers.
            Assert.Contains("<action sheet> \"Target UI Not Permitted For Current Role.Switch Context?\"  answer: Yes | No", asked);
            Assert.Contains("#page/context/switchcontext/switchcontextui\"", switched);
        }

        [Fact]
        public void Push_TappedAfterTheAppWasSwipedAway_IsOpenedAtTheNextSignIn()
        {
            SignedIn(Server(), out var phone);
            // Swiping first means the push arrives while the app is closed, so the tap must start
            // the app and open the target after the sign-in.
            phone.Execute("swipe");
            phone.Execute("push " + Visit);

            string screen = phone.Execute("tap notification 1001");

            Assert.Contains("[VWWebPage]", screen);
            Assert.Contains("#page/VISITS/VISITLOG/VISITLOG_UI\"", screen);
        }

        [Fact]
        public void ResourceString_NamesTheNotificationChannelAPushIsPostedTo()
        {
            // No server is added because the channel check only needs the app started and a push
            // posted.
            var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);

            phone.Execute("push " + Visit);

            var manager = (NotificationManager)phone.Device.GetSystemService(Android.Content.Context.NotificationService);
            // The expected channel id is the ToString value of the resource constant, and the
            // notification must be posted on exactly that id.
            string channel = lordaLix.Droid.Resource.String.default_notification_channel_id.ToString();
            Assert.Equal("Unify Notifications", manager.GetNotificationChannel(channel).Name);
            Assert.Equal(channel, manager.ActiveNotifications[1001].ChannelId);
        }

        [Fact]
        public void Swipe_SchedulesTheServiceRestartAndTheAutoLogoutReminderFiresLater()
        {
            SignedIn(Server(), out var phone);

            string swiped = phone.Execute("swipe");
            // Wait takes seconds, as the minutes constant times 60 on the next line shows; 5
            // seconds is enough for the restart alarm. If AUTOLOGOUT_IN_MINS were 30, the next
            // wait would be 1800.
            string restarted = phone.Execute("wait 5");
            string reminded = phone.Execute("wait " + AppManager.AUTOLOGOUT_IN_MINS * 60);

            Assert.Contains("(no activity; the app is closed)", swiped);
            Assert.True(AppManager.IsAppKilled);
            Assert.Contains("(alarm fired: AlarmReceiver)", restarted);
            Assert.Contains("(alarm fired: AlarmHandler \"Warning\")", reminded);
            // A regex is used because the warning notification's id is not fixed.
            Assert.Matches("\\(notification \\d+: Warning - Unify Will Logout In 1 Minutes\\)", reminded);
        }

        [Fact]
        public void Crash_NextStartUploadsTheCrashLogAtSignIn()
        {
            var server = Server();
            string data = SignInPhone.NewDataDir();
            SignedIn(server, out var phone, data);
            // Kept as a lambda so each call counts the crash-log uploads the server has recorded
            // up to that moment.
            Func<int> uploads = () => server.Requests.Count(r => r.StartsWith("POST /fileservice/files?relPath=crashlogs&fileName=DCrashLog.txt"));

            phone.Execute("crash");
            // The count is taken after the crash but before the restart, so the single upload must
            // come from the next start.
            int before = uploads();
            // The restart reuses the same data directory; the crashed phone is kept in phone and
            // must report Stopped.
            SignInPhone.Start(data, out _);

            Assert.True(phone.Stopped);
            Assert.Equal(0, before);
            Assert.Equal(1, uploads());
            Assert.Equal("", AppManager.AppCrashDatas);
        }

        /// <summary>
        /// With ok, the stored sign-in is resumed without another authorize request; with cancel,
        /// exactly one new one is expected.
        /// </summary>
        [Theory]
        [InlineData("ok", 0)]
        [InlineData("cancel", 1)]
        public void Passcode_OkResumesTheStoredSignInAndCancelSignsInAnew(string answer, int newSignIns)
        {
            var server = Server(secure: true);
            string data = SignInPhone.NewDataDir();
            SignedIn(server, out _, data);
            // Baseline count of authorize requests from the first sign-in, compared after the
            // passcode answer.
            int authorizations = server.Requests.Count(r => r.Contains("/connect/authorize"));
            // Set before the second start so the restarted app shows the passcode screen; Dispose
            // clears it again.
            Environment.SetEnvironmentVariable("LORDALIX_PASSCODE", "on");

            var phone = SignInPhone.Start(data, out _);
            string screen = phone.Execute("passcode " + answer);

            // This text is the phone's error reply when the passcode command finds no screen to
            // answer.
            Assert.DoesNotContain("! no passcode screen is waiting", screen);
            Assert.Contains("#page/VISITS/VISITPLAN/VISITPLAN_UI\"", screen);
            Assert.Equal(authorizations + newSignIns, server.Requests.Count(r => r.Contains("/connect/authorize")));
        }

        [Fact]
        public void NotificationBadge_ShowsTheUnreadCountAndFallsAfterAckAndRemove()
        {
            SignedIn(Server(), out var phone);
            var answers = new List<string>();
            // The bridge callback collects every plugin answer. play sends one request, runs
            // "screen" on the phone, and returns the latest answer parsed as JSON.
            var bridge = new NativeExecution((sender, result) => answers.Add(result));
            Func<string, JObject> play = message =>
            {
                bridge.ProcessPluginRequest(PluginRequest.Parse(message));
                phone.Execute("screen");
                return JObject.Parse(answers.Last());
            };

            string menu = phone.Execute("menu");
            string list = phone.Execute("tap slNotificationIcon");
            // Acknowledging message 1001 marks it read on the server, so the badge is expected to
            // fall from 2 to 1.
            var acked = play("{\"hdr\":{\"CallbackId\":\"cb1\",\"Plugin\":\"Notification\",\"Action\":\"SendRNSAck\"},\"meta\":{},\"data\":{\"Msgno\":\"1001\"}}");
            string afterAck = phone.Execute("menu");
            phone.Execute("tap slNotificationIcon");
            // Removing message 1002 deletes the last unread one, after which no badge label is
            // shown.
            var removed = play("{\"hdr\":{\"CallbackId\":\"cb2\",\"Plugin\":\"Notification\",\"Action\":\"RemoveNotify\"},\"meta\":{},\"data\":{\"msgnos\":[1002]}}");
            string afterRemove = phone.Execute("menu");
            // Without msgnos, RemoveNotify is expected to answer ERROR.
            var missing = play("{\"hdr\":{\"CallbackId\":\"cb3\",\"Plugin\":\"Notification\",\"Action\":\"RemoveNotify\"},\"meta\":{},\"data\":{}}");

            Assert.Contains("[BadgeLabel] label \"2\"", menu);
            Assert.Contains("#page/notification/notificationlist/notificationlistui\"", list);
            Assert.Equal("OK", (string)acked["StatusName"]);
            Assert.Contains("[BadgeLabel] label \"1\"", afterAck);
            Assert.Equal("cb2", (string)removed["CallbackId"]);
            Assert.Equal("OK", (string)removed["StatusName"]);
            Assert.DoesNotContain("[BadgeLabel]", afterRemove);
            Assert.Equal("ERROR", (string)missing["StatusName"]);
        }
    }
}
