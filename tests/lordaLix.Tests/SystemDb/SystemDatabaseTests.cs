/*
 * Builds the System database the app ships, in a new SQLite file per test, and drives its named
 * tasks through LocalDBHelper with the app's view models. The constructor registers the test
 * platform, sets a seed user context and an empty selected server, and opens the file. It then
 * runs the decrypted asset script on that connection and hands the connection to AppManager. The
 * script is decrypted with the two hex arguments that a regular expression finds in the Android
 * connection source, so the test follows whatever that source holds. Dispose detaches and closes
 * the connection and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using lordaLix.Forms.Library;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Geofence;
using lordaLix.RT.Library.Models;
using lordaLix.Tests.RT;
using Mono.Data.Sqlite;
using Xunit;

namespace lordaLix.Tests.SystemDb
{
    /// <summary>
    /// The shipped System database: the asset System.txt decrypted with the key and IV written in
    /// DSSqliteConnection and run into a new SQLite file, as GetSystemConnection does on first
    /// start, then the System tasks run through LocalDBHelper with the view models the app uses.
    /// </summary>
    public class SystemDatabaseTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so every test starts on a new database file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sysdb_tests_" + Guid.NewGuid().ToString("N"));
        private readonly string dbPath;
        /// <summary>
        /// Not readonly: the server test replaces it to simulate a restart, and Dispose must close
        /// whichever connection is current.
        /// </summary>
        private SqliteConnection system;

        public SystemDatabaseTests()
        {
            Directory.CreateDirectory(folder);
            dbPath = Path.Combine(folder, "System.db3");
            TestPlatform.Register();
            // The seed context App(string) sets before the server list appears.
            AppManager.GetAppManager(new Context { User = "", Language = 1, Transactionid = Guid.Empty });
            // An empty selected server; the login test replaces it with a stored one.
            AppManager.SelectedServer = new ServerInformation_VM();

            // DSSqliteConnection.GetSystemConnection, first start: open, run the decrypted asset.
            system = new SqliteConnection("Data Source=" + dbPath);
            system.Open();
            // The whole decrypted script runs as one command, creating the tables before any task
            // runs.
            new SqliteCommand(DecryptedAsset(), system).ExecuteNonQuery();
            // The tasks below reach the file through this property; the restart step sets it again
            // after reopening.
            AppManager.SystemDBConnection = system;
        }

        public void Dispose()
        {
            // Cleared before disposing so AppManager is not left holding a closed connection. If
            // the folder cannot be deleted because of an IOException, that is ignored.
            AppManager.SystemDBConnection = null;
            system.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// System.txt (copied to the output) decrypted with the two hex strings of the Sym_Decryption
        /// call in DSSqliteConnection.cs, turned into bytes as its StringToByteArray does.
        /// </summary>
        private static string DecryptedAsset()
        {
            // Reads the Android source text from the repository and pulls out the two hex
            // arguments of its Sym_Decryption call. If the call's shape changes, the assert fails
            // with a message rather than decrypting with other bytes.
            string source = File.ReadAllText(Path.Combine(RepoRoot(), "lordaLix.Droid", "src", "Library", "DSSqliteConnection.cs"));
            // Each group captures only the hex digits between quotes: group 1 is the first
            // argument, group 2 the second.
            Match call = Regex.Match(source, "Sym_Decryption\\(sr\\.ReadToEnd\\(\\), StringToByteArray\\(\"([0-9A-Fa-f]*)\"\\), StringToByteArray\\(\"([0-9A-Fa-f]*)\"\\)\\)");
            Assert.True(call.Success, "DSSqliteConnection no longer decrypts System.txt with two hex literals");
            // System.txt has to be present in the test output folder.
            return CryptoHelper.Sym_Decryption(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "System.txt")),
                StringToByteArray(call.Groups[1].Value), StringToByteArray(call.Groups[2].Value));
        }

        private static byte[] StringToByteArray(string hex)
        {
            // Takes characters two at a time from even offsets and parses each pair in base 16, so
            // "0aff" gives 0x0A and 0xFF. An odd length makes the last Substring throw.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// Searches upward, first from the output folder and then from this source file's folder as
        /// recorded by CallerFilePath, for a directory containing lordaLix.Droid.
        /// </summary>
        private static string RepoRoot([CallerFilePath] string here = "")
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(here) })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "lordaLix.Droid")))
                    {
                        return dir.FullName;
                    }
                }
            }
            throw new DirectoryNotFoundException("repository root");
        }

        private static async Task<ServerList_VM> ListServers()
        {
            var list = new ServerList_VM();
            // FET_SERVER_LIST fills ServerList on a new view model.
            await LocalDBHelper.ExecuteOnDBAsync(list, "FET_SERVER_LIST");
            return list;
        }

        private static async Task AddServer(string name, string url, int debug)
        {
            // ServerInformation.BtnSave_Clicked for a new server.
            var vm = new ServerInformation_VM { id = -1, name = name, base_url = url, is_debug = debug, app_folder = Guid.NewGuid().ToString() };
            // Each server gets a new GUID as app_folder. The insert goes through the queued path
            // that the save button uses, not ExecuteOnDBAsync.
            await LocalDBHelper.GetQueryListAsync(new DBQueueModel(vm, "INS_NEW_SERVER"));
        }

        [Fact]
        public void Asset_decrypts_to_the_readable_source_beside_it()
        {
            // The decrypted asset must equal the plain System.sql kept beside it, so the two have
            // to change together.
            string sql = File.ReadAllText(Path.Combine(RepoRoot(), "lordaLix.Droid", "Assets", "System.sql"));
            Assert.Equal(sql, DecryptedAsset());
        }

        [Fact]
        public async Task Servers_are_added_listed_edited_made_default_and_deleted()
        {
            // A new database holds no servers.
            Assert.Empty((await ListServers()).ServerList);

            await AddServer("Dev", "https://dev.example", 1);
            await AddServer("Prod", "https://prod.example", 0);
            var list = await ListServers();
            // Servers come back in insertion order, with is_debug kept and no default set.
            Assert.Equal(new[] { "Dev", "Prod" }, list.ServerList.Select(s => s.name));
            Assert.Equal(1, list.ServerList[0].is_debug);
            Assert.All(list.ServerList, s => Assert.Equal(0, s.is_default));

            // No default yet: FET_DEF_SERVER leaves the fresh object's id at -1.
            var def = new ServerInformation_VM();
            await LocalDBHelper.ExecuteOnDBAsync(def, "FET_DEF_SERVER");
            Assert.Equal(-1, def.id);

            // Edit (ServerInformation with an id): FET_SERVER_INFO, then UPD_SERVER_INFO.
            int prodId = list.ServerList[1].id;
            var edit = new ServerInformation_VM { id = prodId };
            await LocalDBHelper.ExecuteOnDBAsync(edit, "FET_SERVER_INFO");
            Assert.Equal("https://prod.example", edit.base_url);
            string folderOfProd = edit.app_folder;
            edit.name = "Production";
            edit.is_debug = 1;
            // The queue model is built with the insert task and then retargeted to
            // UPD_SERVER_INFO. With the id set, the row is updated in place and its app_folder
            // kept.
            var upd = new DBQueueModel(edit, "INS_NEW_SERVER");
            upd.TaskName = "UPD_SERVER_INFO";
            await LocalDBHelper.GetQueryListAsync(upd);

            // Tapping a server saves it as the default (UPD_DEF_SERVER); another tap moves it.
            await LocalDBHelper.ExecuteOnDBAsync(list.ServerList[0], "UPD_DEF_SERVER");
            await LocalDBHelper.ExecuteOnDBAsync((await ListServers()).ServerList[1], "UPD_DEF_SERVER");
            def = new ServerInformation_VM();
            await LocalDBHelper.ExecuteOnDBAsync(def, "FET_DEF_SERVER");
            Assert.Equal(prodId, def.id);
            Assert.Equal("Production", def.name);
            Assert.Equal(1, def.is_debug);
            Assert.Equal(folderOfProd, def.app_folder);

            // The list survives a restart (a new connection on the same file).
            system.Dispose();
            // Reopening the same file on a new connection simulates a restart.
            system = new SqliteConnection("Data Source=" + dbPath);
            system.Open();
            AppManager.SystemDBConnection = system;
            list = await ListServers();
            // The default flag survives the reopen: only Prod, second in the list, is default.
            Assert.Equal(new[] { 0, 1 }, list.ServerList.Select(s => s.is_default));

            // Delete (ServerListPage "DeleteClicked"): del_id stamped on every row, DEL_SERVER on the list.
            foreach (var item in list.ServerList)
            {
                // DEL_SERVER runs on the whole list, so every row carries the id to delete.
                // Deleting the default server leaves no default.
                item.del_id = prodId;
            }
            await LocalDBHelper.ExecuteOnDBAsync(list, "DEL_SERVER");
            list = await ListServers();
            Assert.Equal(new[] { "Dev" }, list.ServerList.Select(s => s.name));
            def = new ServerInformation_VM();
            await LocalDBHelper.ExecuteOnDBAsync(def, "FET_DEF_SERVER");
            Assert.Equal(-1, def.id);
        }

        [Fact]
        public async Task A_deep_linked_default_server_takes_the_default_and_keeps_its_offline_components()
        {
            await AddServer("Dev", "https://dev.example", 0);
            await LocalDBHelper.ExecuteOnDBAsync((await ListServers()).ServerList[0], "UPD_DEF_SERVER");

            // MainActivity's app link: INS_NEW_SERVER_DEF with is_default = 1.
            await LocalDBHelper.ExecuteOnDBAsync(new ServerInformation_VM { base_url = "https://link.example", name = "Link", is_default = 1, app_folder = "F" }, "INS_NEW_SERVER_DEF");
            var def = new ServerInformation_VM();
            await LocalDBHelper.ExecuteOnDBAsync(def, "FET_DEF_SERVER");
            Assert.Equal("Link", def.name);
            Assert.Equal(1, (await ListServers()).ServerList.Count(s => s.is_default == 1));

            // OfflineHelper.UpdateApp stores the component; the next FET_DEF_SERVER lists it for MovetoAIList.
            def.component = "CMP1";
            def.service_name = "SVC1";
            def.app_db_path = "/data/CMP1/app.db";
            // Stores component, service name and database path against the default server; a later
            // FET_DEF_SERVER reads them back.
            await LocalDBHelper.ExecuteOnDBAsync(def, "INS_NEW_OFFLINE_PATH");
            var again = new ServerInformation_VM();
            await LocalDBHelper.ExecuteOnDBAsync(again, "FET_DEF_SERVER");
            // MovetoAIList keys AI_List by component in lower case, so CMP1 is found as cmp1.
            again.MovetoAIList();
            Assert.Equal("SVC1", again.AI_List["cmp1"].ai_svc);
            Assert.Equal("/data/CMP1/app.db", again.AI_List["cmp1"].appdb_path);
        }

        [Fact]
        public async Task Login_history_favourites_trackers_and_debug_records_round_trip()
        {
            await AddServer("Dev", "https://dev.example", 0);
            // The stored server becomes the selected one and supplies server_id for the login
            // rows.
            AppManager.SelectedServer = (await ListServers()).ServerList[0];
            int serverId = AppManager.SelectedServer.id;

            // SecurityHelper.UpdateLastLogin, then the offline start (FET_OFFLINE_LOGIN).
            var login = new LoginHistory { server_id = serverId, app_root_folder = "F", last_user_defaults = "{}", last_bpc = "[1]", online_bpc = "[2]", last_login_time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc) };
            await LocalDBHelper.ExecuteOnDBAsync(login, "INS_OFFLINE_LOGIN");
            // The same record is inserted twice. The fetch still returns its values, including the
            // exact UTC login time.
            await LocalDBHelper.ExecuteOnDBAsync(login, "INS_OFFLINE_LOGIN");
            var stored = new LoginHistory { server_id = serverId };
            await LocalDBHelper.ExecuteOnDBAsync(stored, "FET_OFFLINE_LOGIN");
            Assert.NotEqual(-1, stored.id);
            Assert.Equal("[1]", stored.last_bpc);
            Assert.Equal(login.last_login_time, stored.last_login_time);
            // Logout drops the cached online menu only.
            await LocalDBHelper.ExecuteOnDBAsync(new LoginHistory { server_id = serverId }, "DEL_ONLINE_BPC");
            stored = new LoginHistory { server_id = serverId };
            await LocalDBHelper.ExecuteOnDBAsync(stored, "FET_ONLINE_LOGIN");
            Assert.Null(stored.online_bpc);
            Assert.Equal("[1]", stored.last_bpc);
            // A server id with no history leaves id at -1, the value a new object has.
            var none = new LoginHistory { server_id = serverId + 1 };
            await LocalDBHelper.ExecuteOnDBAsync(none, "FET_OFFLINE_LOGIN");
            Assert.Equal(-1, none.id);

            // HamburgerPage favourites.
            await LocalDBHelper.ExecuteOnDBAsync(new Fav_Act_Details { user = "U1", role = "R1", ou = "3", act_code = "B" }, "INS_FAV_ACT");
            await LocalDBHelper.ExecuteOnDBAsync(new Fav_Act_Details { user = "U1", role = "R1", ou = "3", act_code = "A" }, "INS_FAV_ACT");
            // After adding B and A and deleting B, only A remains for that user, role and ou.
            await LocalDBHelper.ExecuteOnDBAsync(new Fav_Act_Details { user = "U1", role = "R1", ou = "3", act_code = "B" }, "DEL_FAV_ACT");
            var favs = new Fav_Act_VM { user = "U1", role = "R1", ou = "3" };
            await LocalDBHelper.ExecuteOnDBAsync(favs, "GET_FAV_ACT");
            Assert.Equal(new[] { "A" }, favs.Fav_Act_List.Select(f => f.act_code));

            // GeoPlugin stores a tracker; login restarts it from FET_GEOTRACK_TASK; stopping deletes it.
            var tracker = new GeoTask_Info("T1", new Metadata { Component = "CMP1", Task = "Sync_gtupd" }, new Dictionary<string, object> { { "k", "v" } });
            // The tracker carries a metadata object and a dictionary of extra inputs. Both come
            // back from FET_GEOTRACK_TASK, with the dictionary value read through ToString.
            await LocalDBHelper.ExecuteOnDBAsync(tracker, AppConstants.SYS_GEOTRACK_INS);
            var trackers = new GeoTask_Info_VM();
            await LocalDBHelper.ExecuteOnDBAsync(trackers, "FET_GEOTRACK_TASK");
            Assert.Equal("CMP1", Assert.Single(trackers.GeoTask_Info_list).Tracker_Meta.Component);
            Assert.Equal("v", trackers.GeoTask_Info_list[0].AddtionalInputs["k"].ToString());
            // Deleting with the same tracker object leaves the list empty.
            await LocalDBHelper.ExecuteOnDBAsync(tracker, AppConstants.SYS_GEOTRACK_DEL);
            trackers = new GeoTask_Info_VM();
            await LocalDBHelper.ExecuteOnDBAsync(trackers, "FET_GEOTRACK_TASK");
            Assert.Empty(trackers.GeoTask_Info_list);

            // DebugPage reads the recorded service calls.
            using (var c = system.CreateCommand())
            {
                // Rows are inserted directly, by column position: two for UI1/T1 with times 10/20
                // and 30/40, and one for UI2/T2.
                c.CommandText = "INSERT INTO task_details VALUES ('r1','UI1','T1','req1','res1',10,20),('r2','UI1','T1','req2','res2',30,40),('r3','UI2','T2','q','s',1,2)";
                c.ExecuteNonQuery();
            }
            var uis = new TaskDetailsList();
            await LocalDBHelper.ExecuteOnDBAsync(uis, "GET_UI");
            // GET_UI lists each UI once, although UI1 has two rows.
            Assert.Equal(new[] { "UI1", "UI2" }, uis.TDList.Select(t => t.ui));
            var tasks = new TaskDetailsList();
            tasks.TDList.Add(new Task_Details { ui = "UI1" });
            // GET_TASK takes its ui from the entry added to TDList. The list then holds only T1,
            // once, despite two matching rows.
            await LocalDBHelper.ExecuteOnDBAsync(tasks, "GET_TASK");
            Assert.Equal(new[] { "T1" }, tasks.TDList.Select(t => t.task));
            var details = new Task_Details { ui = "UI1", task = "T1" };
            await LocalDBHelper.ExecuteOnDBAsync(details, "GET_REQ_DATA");
            await LocalDBHelper.ExecuteOnDBAsync(details, "GET_RES_DATA");
            // For UI1/T1, the request and response of r2, the row with the later times 30 and 40,
            // are returned rather than those of r1.
            Assert.Equal(("r2", "req2", 30L, "res2", 40L), (details.requestId, details.request, details.requestTime, details.response, details.responseTime));
        }
    }
}
