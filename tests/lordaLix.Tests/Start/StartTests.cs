/*
 * Drives the app from its launcher through the host's Phone and checks the server list screens and
 * what they save. Each test starts on a new data folder. The add-and-edit test also starts a
 * second phone on the same folder to see the list after a restart. Screens are compared as text,
 * and Rows keeps only the numbered list lines. The last test reads the saved row back through the
 * app's own database calls.
 */
using System;
using System.IO;
using System.Linq;
using lordaLix.Host;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using lordaLix.Forms.Library;
using Xunit;

namespace lordaLix.Tests.Start
{
    /// <summary>
    /// The program as it joins itself: the host starts the MainLauncher activity (SplashActivity) through the Android
    /// stand-in, which starts MainActivity, Forms and the App; the jobs are driven through the host's own commands.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Makes a GUID-named folder under the output directory per call, so no test sees another's
        /// data.
        /// </summary>
        static string NewDataDir()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "start-data", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static Phone Start(string data, out string screen)
        {
            // A GPS fix, as a phone has one (MainActivity.OnResume reads it for its mock-location check).
            Environment.SetEnvironmentVariable("LORDALIX_GPS_FIX", "12.97,77.59");
            var phone = new Phone();
            screen = phone.Start(data, typeof(lordaLix.Droid.SplashActivity).Assembly);
            // No store update is offered for the version that was last used.
            Assert.DoesNotContain("answer: OK | LATER", screen);
            return phone;
        }

        /// <summary>
        /// Keeps lines that, after leading spaces, are longer than two characters, start with a
        /// digit and contain ". ", each trimmed. A line like "  1. [Name] label ..." is kept; a
        /// page heading is dropped.
        /// </summary>
        static string Rows(string screen) => string.Join("\n", screen.Split('\n').Where(l => l.TrimStart().Length > 2 && char.IsDigit(l.TrimStart()[0]) && l.Contains(". ")).Select(l => l.Trim()));

        [Fact]
        public void Start_LauncherLeadsToEmptyServerList_WithNoExceptionLogged()
        {
            var phone = Start(NewDataDir(), out string screen);

            Assert.Contains("[ServerListPage]", screen);
            Assert.Contains("[lstServerList] list, 0 rows", screen);
            Assert.Equal("MainActivity", phone.TopActivity.GetType().Name);
            Assert.DoesNotContain(phone.Log, l => l.Contains("Exception") || l.StartsWith("E/"));
            // Reaching the server list is enough to create the System database file in the data
            // folder.
            Assert.True(File.Exists(Path.Combine(phone.Device.DataDir, "app_null", "Databases", "System.db3")));
        }

        [Fact]
        public void Servers_AddEditDefaultDelete_ListShowsEachChangeAndKeepsItAcrossRestart()
        {
            string data = NewDataDir();
            var phone = Start(data, out _);
            phone.Execute("tap btnNew");
            phone.Execute("type txtName Alpha");
            phone.Execute("type txtUrl http://localhost:1");
            phone.Execute("toggle swtDebug");
            // The debug switch is toggled before saving. The saved row shows its Edit and Delete
            // actions.
            Assert.Equal("1. [Name] label \"Alpha\"  {Edit|Delete}", Rows(phone.Execute("tap btnSave")));
            phone.Execute("tap btnNew");
            phone.Execute("type txtName Beta");
            phone.Execute("type txtUrl http://localhost:2");
            Assert.Contains("2. [Name] label \"Beta\"", Rows(phone.Execute("tap btnSave")));
            // "1:Edit" targets the Edit action of row 1, which opens the form with the saved URL.
            Assert.Contains("[txtUrl] entry \"http://localhost:1\"", phone.Execute("tap 1:Edit"));
            phone.Execute("type txtName Alpha Prime");
            Assert.Contains("1. [Name] label \"Alpha Prime\"", Rows(phone.Execute("tap btnSave")));
            // Picking row 1 makes it the default, shown by the Start icon. After row 2 is deleted
            // only that row remains.
            phone.Execute("pick 1");
            Assert.Equal("1. label \"icon:Start\"  [Name] label \"Alpha Prime\"  {Edit|Delete}", Rows(phone.Execute("tap 2:Delete")));

            // A new phone on the same folder shows the same row, so the default and the edit were
            // stored.
            var restarted = Start(data, out string screen);
            Assert.Equal("1. label \"icon:Start\"  [Name] label \"Alpha Prime\"  {Edit|Delete}", Rows(screen));
        }

        /// <summary>
        /// One row with an empty name and one with an empty URL.
        /// </summary>
        [Theory]
        [InlineData("", "http://localhost:1")]
        [InlineData("Alpha", "")]
        public void ServerInformation_EmptyField_IsRefusedAndTheFormStays(string name, string url)
        {
            var phone = Start(NewDataDir(), out _);
            phone.Execute("tap btnNew");
            phone.Execute("type txtName " + name);
            phone.Execute("type txtUrl " + url);

            string screen = phone.Execute("tap btnSave");

            Assert.Contains("[ServerInformation]", screen);
            // Cancelling shows an empty list, so the refused save stored nothing.
            Assert.Contains("[lstServerList] list, 0 rows", phone.Execute("tap btnCancel"));
        }

        [Fact]
        public void ServerInformation_DebugSwitch_IsSavedAsIsDebugOnTheServerRow()
        {
            var phone = Start(NewDataDir(), out _);
            phone.Execute("tap btnNew");
            phone.Execute("type txtName Alpha");
            phone.Execute("type txtUrl http://localhost:1");
            phone.Execute("toggle swtDebug");
            phone.Execute("tap btnSave");

            var list = new ServerList_VM();
            // Lists servers the way the app does, then fetches the single row by id to read the
            // stored is_debug. Single fails if more than one server was saved.
            lordaLix.UI.BL.ServerList_Manager.FetServerList(list).GetAwaiter().GetResult();
            var saved = list.ServerList.Single();
            var row = new ServerInformation_VM { id = saved.id };
            LocalDBHelper.ExecuteOnDBAsync(row, "FET_SERVER_INFO").GetAwaiter().GetResult();

            // The toggled switch is stored as 1.
            Assert.Equal(("Alpha", "http://localhost:1", 1), (row.name, row.base_url, row.is_debug));
        }
    }
}
