/*
 * Opens the app's local "System" SQLite database and publishes the open connection through
 * AppManager.SystemDBConnection. When AppManager.bDBCreate is set, the flag is cleared, and the
 * System.txt asset is decrypted and run as SQL on the new connection. Otherwise the existing file
 * is simply opened. Only GetSystemConnection does any work, and it logs errors instead of throwing
 * them.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Runtime;
using lordaLix.RT;
using Xamarin.Essentials;
using System.Data;
using Mono.Data.Sqlite;
using lordaLix.RT.Library;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSSqliteConnection))]
namespace lordaLix.Droid.Library
{
    public class DSSqliteConnection : ISqliteConnection
    {
        /// <summary>
        /// Static, so all instances share the connection opened most recently; each
        /// GetSystemConnection call replaces it.
        /// </summary>
        static SqliteConnection localConnection;

        /// <summary>
        /// P/Invoke bindings to the native SQLite shutdown and initialize entry points.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libsqlite3_xamarin.so", EntryPoint = "sqlite3_shutdown")]
        internal static extern int sqlite3_shutdown();

        [System.Runtime.InteropServices.DllImport("libsqlite3_xamarin.so", EntryPoint = "sqlite3_initialize")]
        internal static extern int sqlite3_initialize();

        public DSSqliteConnection()
        {
        }

        public void GetConnection()
        {
        }

        public void GetOfflineConnection()
        {
        }

        public void GetSystemConnection()
        {
            try
            {
                string dbPath = FileAccessHelper.GetLocalFilePath("System", "db3");

                File.Exists(dbPath);

                if (AppManager.bDBCreate)
                {
                    // The flag is cleared before the script runs, so if creation fails, the next
                    // call takes the open-only branch.
                    AppManager.bDBCreate = false;

                    AppManager.Timber?.Log(LogSeverity.Info, "Creating database");

                    localConnection = new SqliteConnection("Data Source=" + dbPath);

                    localConnection.Open();

                    using (StreamReader sr = new StreamReader(Android.App.Application.Context.Assets.Open("System.txt")))
                    {
                        // The whole asset text is decrypted with two byte arrays parsed from the
                        // hex literals and executed as a single non-query command.
                        new SqliteCommand(CryptoHelper.Sym_Decryption(sr.ReadToEnd(), StringToByteArray("42BA1BD12DBE2555385C6EDECD8DDCCE75294F6152964AE8E6DAE8139056668F"), StringToByteArray("96DB742A46B508456A70D1DAAFAB187B")), localConnection).ExecuteNonQuery();
                    }
                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.Info, "Database already exists");

                    localConnection = new SqliteConnection("Data Source=" + dbPath);

                    localConnection.Open();
                }

                if (localConnection != null)
                {
                    // Reached only when Open succeeded; on failure the catch logs, and AppManager
                    // keeps its previous connection.
                    AppManager.SystemDBConnection = localConnection;
                }
            }
            catch (Exception e)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[DSSqliteConnection.GetSystemConnection] Exception ", e);
            }
        }

        public static byte[] StringToByteArray(string hex)
        {
            // Parses two hex digits at each even index: "0AFF" gives {0x0A, 0xFF}. An odd-length
            // string leaves one digit at the end, so Substring throws.
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

    }
}
