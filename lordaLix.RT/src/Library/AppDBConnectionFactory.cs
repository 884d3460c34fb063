/*
 * Keeps a shared registry of open SQLite connections, one per database file, and maps component
 * names to them. CreateConnection opens or reopens a connection and returns its 1-based slot
 * number. AddCmpToConnection binds component names to that number, and the GetConnection methods
 * resolve a component back to its connection. Both collections are static and have no locking.
 * RemoveAllConnections disposes and nulls them, and the next create or add call rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;
using lordaLix.RT.Library.Models;

namespace lordaLix.RT.Library
{
    public static class AppDBConnectionFactory
    {
        #region Private Members
        /// <summary>
        /// Callers hold slot numbers, so entries are replaced in place and never removed one at a
        /// time; number n means ConnList[n - 1].
        /// </summary>
        static List<SqliteConnection> ConnList = new List<SqliteConnection>();
        static Dictionary<string , int > CMP_CONN_MAP = new Dictionary<string, int>();


        #endregion

        /// <summary>
        /// Returns -1 when the file does not exist or opening throws; otherwise it returns a
        /// 1-based slot number.
        /// </summary>
        public static int CreateConnection(string AppDBPath)
        {
            var Connectionindex = -1;
            try
            {
                if (ConnList == null)
                {
                    ConnList = new List<SqliteConnection>();
                }

                if (AppManager.StorageHelper.FileExists(AppDBPath))
                {
                    SqliteConnection _appSqliteConnection;

                    for (int i = 0; i < ConnList.Count; i++)
                    {
                        // A slot matches when its DataSource equals the file name without folder
                        // or extension, ignoring case; for "/db/Sales.sqlite" the compared text is
                        // "sales".
                        if (ConnList[i].DataSource.Equals(AppDBPath.Substring(AppDBPath.LastIndexOf("/")+1, AppDBPath.LastIndexOf(".") - AppDBPath.LastIndexOf("/") - 1).ToLower(), StringComparison.OrdinalIgnoreCase))
                        {
                            // Reusing the slot keeps its number, so components already mapped to
                            // it reach the fresh connection without being remapped.
                            ConnList[i].Close();
                            ConnList[i].Dispose();
                            ConnList[i] = null;
                            ConnList[i] = new SqliteConnection("Data Source=" + AppDBPath);
                            ConnList[i].Open();
                            Connectionindex = i + 1;
                            return Connectionindex;
                        }
                    }

                    _appSqliteConnection = new SqliteConnection("Data Source=" + AppDBPath);

                    _appSqliteConnection.Open();
                    ConnList.Add(_appSqliteConnection);
                    // Count after Add is the new entry's 1-based position, so the first connection
                    // gets 1.
                    Connectionindex = ConnList.Count();

                }
            }
            catch(Exception ex)
            {
                Connectionindex = -1;
                AppManager.Timber.Log(LogSeverity.DEBUG, "AppDBConnectionFactory.CreateConnection Exception " + ex.Message);
            }
            
            return Connectionindex;
        }

        /// <summary>
        /// Binds each component name, lowercased, to index, and moves a name that is already mapped
        /// to the new index. The index is not checked against the list. If an item throws, the
        /// names processed before it stay mapped and the method returns false.
        /// </summary>
        public static bool AddCmpToConnection(int index, List<ComponentInfo> CMPNames)
        {
            bool bRet = false;

            try
            {
                if (CMP_CONN_MAP == null)
                {
                    CMP_CONN_MAP = new Dictionary<string, int>();
                }

                foreach (ComponentInfo cmp in CMPNames)
                {
                    if (CMP_CONN_MAP.ContainsKey(cmp.cmp_name.ToLower()))
                    {
                        CMP_CONN_MAP[cmp.cmp_name.ToLower()] = index;
                    }
                    else
                    {
                        CMP_CONN_MAP.Add(cmp.cmp_name.ToLower(), index);
                    }
                }

                bRet = true;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "AppDBConnectionFactory.AddCmpToConnection Exception " + ex.Message);
            }
            
            return bRet;

        }

        /// <summary>
        /// Both sides are lowercased, so lookup ignores case. An unknown component gives null.
        /// After RemoveAllConnections the null map throws inside the try, which is logged and also
        /// gives null.
        /// </summary>
        public static SqliteConnection GetConnection(string CMP)
        {
            try
            {
                int ConnectionIndex = -1;

                if (CMP_CONN_MAP.TryGetValue(CMP.ToLower(), out ConnectionIndex))
                {
                    return ConnList[ConnectionIndex - 1];
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG,"AppDBConnectionFactory.GetConnection Exception " + ex.Message);
            }
            
            return null;
        }

        /// <summary>
        /// Unlike CreateConnection, this returns the 0-based list position (the stored number minus
        /// one); -1 means the component is not mapped or the lookup threw.
        /// </summary>
        public static int GetConnectionIndex(string CMP)
        {

            int ConnectionIndex = -1;

            try
            {
                if (CMP_CONN_MAP.TryGetValue(CMP.ToLower(), out ConnectionIndex))
                {
                    return ConnectionIndex - 1;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "AppDBConnectionFactory.GetConnection Exception " + ex.Message);
            }

            return -1;
        }

        /// <summary>
        /// Expects the 1-based number from CreateConnection. -1 or an empty list gives null
        /// directly; 0 or a number past the end throws inside the try and also gives null after
        /// logging.
        /// </summary>
        public static SqliteConnection GetConnection(int Index)
        {
            try
            {
                if (Index != -1 && ConnList.Count > 0)
                {
                    return ConnList[Index - 1];
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "AppDBConnectionFactory.GetConnection Exception " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Connections are disposed without a separate Close, and null slots are skipped by the ?.
        /// operator. Numbers held by callers lose their meaning afterwards, because the next
        /// CreateConnection counts from 1 again.
        /// </summary>
        public static void RemoveAllConnections()
        {
            try
            {
                if (ConnList != null)
                {
                    foreach (var conn in ConnList)
                    {
                        conn?.Dispose();
                    }
                }
                ConnList = null;

                if (CMP_CONN_MAP != null && CMP_CONN_MAP.Count > 0)
                {
                    CMP_CONN_MAP.Clear();
                }
                CMP_CONN_MAP = null;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[AppDBConnectionFactory.RemoveAllConnections] Exception ", ex);
            }
        }
    }
}
