/*
 * Runs tasks described by task_query_meta rows against real SQLite files in a temporary folder
 * made for each test. The constructor registers the test platform, sets the app context (user U1,
 * role R1, ou 3), and builds System.db3 with its tables and task rows. Only then does it install
 * that connection as AppManager.SystemDBConnection. Each row gives a task name, query number, type
 * (I, S or U), single or multi instance, SQL, and an optional control. The tests check that all of
 * a task's queries succeed or are rolled back together. LocalDBHelper runs tasks on the System
 * database, and LocalDBServiceExecutor runs them on a component database registered through
 * AppDBConnectionFactory. Dispose undoes all of this and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using Mono.Data.Sqlite;
using Xunit;

namespace lordaLix.Tests.RT
{
    /// <summary>
    /// Tasks defined by task_query_meta rows, run by LocalDBHelper on the System database and by
    /// LocalDBServiceExecutor on a component database, both real SQLite files.
    /// </summary>
    public class LocalDBTaskTests : IDisposable
    {
        /// <summary>
        /// A new folder name per test, since xUnit builds a new instance of the class for each
        /// test.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "rt_tests_" + Guid.NewGuid().ToString("N"));
        private readonly SqliteConnection system;

        public LocalDBTaskTests()
        {
            Directory.CreateDirectory(folder);
            TestPlatform.Register();
            // These context values are bound as @ctxt_userid and @ctxt_ou, which is why
            // INS_FAV_ACT stores U1/3.
            AppManager.GetAppManager(new Context { User = "U1", Role = "R1", Ouinstance = 3, Language = 1 });
            system = Open(Path.Combine(folder, "System.db3"),
                "CREATE TABLE servers(id INTEGER PRIMARY KEY, name TEXT, base_url TEXT, is_default INTEGER, offline_path TEXT);" +
                "CREATE TABLE favourites(usr TEXT, ou INTEGER, act_code TEXT);" +
                "CREATE TABLE task_details(ui TEXT, task TEXT);" +
                "INSERT INTO task_details VALUES('UI1','T1'),('UI1','T2'),('UI2','T3');");
            // Parameter names match the view model's properties; @OfflinePath is bound from a list
            // property.
            AddTask(system, "INS_NEW_SERVER", 1, "I", "single", "INSERT INTO servers(name, base_url, is_default, offline_path) VALUES(@name, @base_url, @is_default, @OfflinePath)");
            // The alias makes the offline_path column fill the OfflinePath property.
            AddTask(system, "FET_DEF_SERVER", 1, "S", "single", "SELECT id, name, base_url, is_default, offline_path AS OfflinePath FROM servers WHERE is_default = 1");
            AddTask(system, "INS_FAV_ACT", 1, "I", "single", "INSERT INTO favourites(usr, ou, act_code) VALUES(@ctxt_userid, @ctxt_ou, @act_code)");
            // A multi task with control TDList: the rows fill the TDList collection, and @ui is
            // read from the row already in that collection.
            AddTask(system, "GET_TASK", 1, "S", "multi", "SELECT task FROM task_details WHERE ui = @ui ORDER BY task", "TDList");
            // INS_TWICE query 1 inserts a server and query 2 fails on a missing table, so a
            // correct rollback must also undo query 1.
            AddTask(system, "INS_TWICE", 1, "I", "single", "INSERT INTO servers(name, base_url, is_default) VALUES(@name, @base_url, 0)");
            AddTask(system, "INS_TWICE", 2, "I", "single", "INSERT INTO no_such_table VALUES(@name)");
            // Installed last, after the schema and every task row exist.
            AppManager.SystemDBConnection = system;
        }

        public void Dispose()
        {
            // Unset before the connection is disposed.
            AppManager.SystemDBConnection = null;
            system.Dispose();
            AppDBConnectionFactory.RemoveAllConnections();
            // An IOException while deleting, for example from a file still open, is ignored so
            // cleanup cannot fail the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private static SqliteConnection Open(string path, string schema)
        {
            var connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            using (var c = connection.CreateCommand())
            {
                // Every database made here gets the task_query_meta table before its own schema.
                c.CommandText = "CREATE TABLE task_query_meta(task_name TEXT, query_no INTEGER, query_type TEXT, instance TEXT, query_string TEXT, control TEXT);" + schema;
                c.ExecuteNonQuery();
            }
            return connection;
        }

        private static void AddTask(SqliteConnection connection, string task, int no, string type, string instance, string sql, string control = null)
        {
            using (var c = connection.CreateCommand())
            {
                c.CommandText = "INSERT INTO task_query_meta VALUES(@t, @n, @q, @i, @s, @c)";
                c.Parameters.AddWithValue("@t", task);
                c.Parameters.AddWithValue("@n", no);
                c.Parameters.AddWithValue("@q", type);
                c.Parameters.AddWithValue("@i", instance);
                c.Parameters.AddWithValue("@s", sql);
                c.Parameters.AddWithValue("@c", control);
                c.ExecuteNonQuery();
            }
        }

        private static long Count(SqliteConnection connection, string table)
        {
            using (var c = connection.CreateCommand())
            {
                // The table name is concatenated into the SQL; only fixed names are passed in.
                c.CommandText = "SELECT COUNT(*) FROM " + table;
                return (long)c.ExecuteScalar();
            }
        }

        [Fact]
        public async Task Insert_from_a_view_model_then_select_fills_another()
        {
            await LocalDBHelper.ExecuteOnDBAsync(new ServerInformation_VM { name = "Main", base_url = "https://main.example", is_default = 1, OfflinePath = new List<string> { "a/b" } }, "INS_NEW_SERVER");
            var selected = new ServerInformation_VM();

            await LocalDBHelper.ExecuteOnDBAsync(selected, "FET_DEF_SERVER");

            Assert.Equal("Main", selected.name);
            Assert.Equal("https://main.example", selected.base_url);
            Assert.True(selected.id > 0);
            // A list property is stored as JSON text and read back into the list.
            Assert.Equal(new[] { "a/b" }, selected.OfflinePath);
        }

        [Fact]
        public async Task Write_binds_context_and_additional_inputs()
        {
            // The dictionary supplies @act_code, which the empty Task_Details does not.
            await LocalDBHelper.ExecuteOnDBAsync(new Task_Details(), "INS_FAV_ACT", new Dictionary<string, object> { { "act_code", "ACT9" } });

            using (var c = system.CreateCommand())
            {
                c.CommandText = "SELECT usr || '/' || ou || '/' || act_code FROM favourites";
                Assert.Equal("U1/3/ACT9", c.ExecuteScalar());
            }
        }

        [Fact]
        public async Task Multi_select_replaces_the_collection_using_its_filter_row()
        {
            var list = new TaskDetailsList();
            // This row acts as the filter: after the task, the list holds T1 and T2 for UI1, and
            // T3 of UI2 is left out.
            list.TDList.Add(new Task_Details { ui = "UI1" });

            await LocalDBHelper.ExecuteOnDBAsync(list, "GET_TASK");

            Assert.Equal(new[] { "T1", "T2" }, list.TDList.Select(t => t.task));
        }

        [Fact]
        public async Task Failing_query_rolls_the_whole_task_back()
        {
            // Query 1 would insert "Half", but query 2 then fails, so the servers table must stay
            // empty.
            await Assert.ThrowsAnyAsync<Exception>(() => LocalDBHelper.ExecuteOnDBAsync(new ServerInformation_VM { name = "Half" }, "INS_TWICE"));

            Assert.Equal(0, Count(system, "servers"));
            // The connection is usable again after the rollback.
            await LocalDBHelper.ExecuteOnDBAsync(new ServerInformation_VM { name = "Next", is_default = 1 }, "INS_NEW_SERVER");
            Assert.Equal(1, Count(system, "servers"));
        }

        [Fact]
        public async Task Component_database_task_runs_through_the_executor_queue()
        {
            string path = Path.Combine(folder, "app.db3");
            // Creates the file with task_query_meta and sync_status and closes it; the task rows
            // are then added through a second connection.
            Open(path, "CREATE TABLE sync_status(tdlld_guid TEXT, status TEXT, posted_counts INTEGER);").Dispose();
            using (var setup = new SqliteConnection("Data Source=" + path))
            {
                setup.Open();
                AddTask(setup, "INS_SYNC_STATUS", 1, "I", "single", "INSERT INTO sync_status VALUES(@tdlld_guid, @status, @posted_counts)");
                AddTask(setup, "FET_TOP", 1, "S", "single", "SELECT tdlld_guid, status, posted_counts FROM sync_status WHERE status = '0'");
                AddTask(setup, "UPD_BAD", 1, "U", "single", "UPDATE sync_status SET status = '9'");
                AddTask(setup, "UPD_BAD", 2, "U", "single", "UPDATE no_such_table SET x = 1");
            }
            // Registers a connection for the file and maps component CMP1 to it, so tasks run with
            // "CMP1" use this database.
            int index = AppDBConnectionFactory.CreateConnection(path);
            AppDBConnectionFactory.AddCmpToConnection(index, new List<ComponentInfo> { new ComponentInfo { cmp_name = "CMP1" } });

            await LocalDBServiceExecutor.ExecuteOnDBAsync(new SyncStatus_VM { tdlld_guid = "g-1", status = "0", posted_counts = 2 }, "INS_SYNC_STATUS", "CMP1");
            // UPD_BAD first sets every status to '9' and then fails. Without the rollback, FET_TOP
            // (status '0') would find nothing, so reading back g-1 proves the rollback happened.
            await Assert.ThrowsAnyAsync<Exception>(() => LocalDBServiceExecutor.ExecuteOnDBAsync(new SyncStatus_VM(), "UPD_BAD", "CMP1"));
            var top = new SyncStatus_VM();
            await LocalDBServiceExecutor.ExecuteOnDBAsync(top, "FET_TOP", "CMP1");

            Assert.Equal("g-1", top.tdlld_guid);
            Assert.Equal(2, top.posted_counts);
        }
    }
}
