/*
 * Downloads and applies offline updates for a component and loads its offline configuration.
 * UpdateApp unzips a downloaded archive into the component's app folder, reruns OfflineInit and
 * runs the INS_NEW_OFFLINE_PATH statement. UpdateDB runs a downloaded, optionally encrypted SQL
 * script between BeginExecution and EndExecution and rolls back on failure. OfflineInit reads
 * unify_discovery.json from the selected server's component folder to set the Sencha URL, the
 * database size limit and the application database connection, then fills the component list from
 * APPDB_CMP_FETCH metadata. Both updates delete their downloaded file in a finally block.
 */
using lordaLix.RT.Library.Models;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace lordaLix.RT.Library
{
    public class OfflineHelper
    {

        /// <summary>
        /// An empty file id is rejected before any download. A false unzip status skips
        /// reinitialisation and the statement without raising an error.
        /// </summary>
        public static async Task UpdateApp(string relativePath, string updateFileId, string Component)
        {
            string downloadFilePath = "";
            
            try
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateApp] Starts relativePath=" + relativePath + ",UpdateField=" + updateFileId);
                

                if (string.IsNullOrEmpty(updateFileId))
                    throw new Exception("Invalid FileId");

                // If this call throws, downloadFilePath is still empty, which is why the finally
                // block checks it before deleting.
                downloadFilePath = await FileService.FileToLocalDownloads(AppManager.StorageHelper.GetBackupFolder(), relativePath, updateFileId);

                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateApp] downloadFilePath=" + downloadFilePath);

                var appRoot = Path.Combine(AppManager.StorageHelper.GetAppFolder(), Component);

                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateApp] appRoot=" + appRoot);

                var unzipStatus = await AppManager.ZipHelper.UnZip(downloadFilePath, appRoot);
                
                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateApp] unzipStatus=" + unzipStatus.ToString());
                
                if (unzipStatus)
                {
                    // OfflineInit runs first, so the offline settings are reloaded from the
                    // extracted files before the statement is executed.
                    await OfflineInit();

                    await LocalDBHelper.ExecuteOnDBAsync(AppManager.SelectedServer, "INS_NEW_OFFLINE_PATH", null);                    

                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[OfflineHelper.UpdateApp] Exception ", ex);
                throw ex;
            }
            finally
            {
                if (!string.IsNullOrEmpty(downloadFilePath))
                    AppManager.StorageHelper.DeleteFile(downloadFilePath);
            }

            AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateApp] Ends");
        }

        /// <summary>
        /// Runs the downloaded script as one execution for Component; decrypt selects whether the
        /// file content is ciphertext.
        /// </summary>
        public static async Task UpdateDB(string relativePath, string scriptFileId, string Component, bool decrypt = false)
        {

            try
            {

                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateDB] Starts relativePath=" + relativePath + ",UpdateField=" + scriptFileId);

                string backupFolderPath = AppManager.StorageHelper.GetBackupFolder();

                string downloadPath = await FileService.FileToLocalDownloads(backupFolderPath, relativePath, scriptFileId);

                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateDB] downloadPath=" + downloadPath);

                // OfflineInit builds its connection from AppManager.SelectedServer, not from the
                // Component argument.
                if (AppDBConnectionFactory.GetConnection(Component) == null)
                {
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateDB] Connection Null For Component" + Component);
                    await OfflineHelper.OfflineInit();
                }


                try
                {
                    string sql = string.Empty;
                    AppManager.GetAppManager().BeginExecution(Component);
                    if (decrypt)
                    {
                       
                        sql = AppManager.StorageHelper.ReadFile(downloadPath);

                        // The file text is decrypted with a fixed key and IV, each converted from
                        // a hex string by StringToByteArray.
                        sql = CryptoHelper.Sym_Decryption(sql, StringToByteArray("<SCRIPT_KEY_HEX_PLACEHOLDER>"), StringToByteArray("<SCRIPT_IV_HEX_PLACEHOLDER>"));

                        await AppManager.GetAppManager().ExecuteQueryAsync(sql);
                    }
                    else
                    {
                        await AppManager.GetAppManager().ExecuteQueryAsync(AppManager.StorageHelper.ReadFile(downloadPath));
                    }

                    AppManager.GetAppManager().EndExecution();

                }
                catch(Exception dbUpdateEx)
                {
                    // A failed script is rolled back, EndExecution is still called, and the error
                    // goes to the outer handler for logging.
                    AppManager.GetAppManager().TrancRollback();
                    AppManager.GetAppManager().EndExecution();

                    throw dbUpdateEx;
                }
                finally {

                    // These deletions run whether or not the script succeeded; the backup folder
                    // path is passed to DeleteFile after the script file.
                    AppManager.StorageHelper.DeleteFile(downloadPath);
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateDB] DeletePath=" + downloadPath); 

                    AppManager.StorageHelper.DeleteFile(backupFolderPath);
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateDB] backupFolder=" + backupFolderPath);
                }
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[OfflineHelper.UpdateDB] Exception ", ex);
                throw ex;
            }

            AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.UpdateDB] Ends");
        }

        /// <summary>
        /// Reads two characters at a time, so "0A1F" uses indexes 0 and 2 and gives {10, 31}. An
        /// odd length makes the last Substring throw, as does a non-hex pair in Convert.ToByte.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Works only on AppManager.SelectedServer.component; a missing or empty discovery file
        /// leaves every setting untouched. Exceptions are logged with their stack trace and
        /// rethrown.
        /// </summary>
        public static async Task OfflineInit()
        {
            try
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Starts");

                string ComponentFolderPath = Path.Combine(AppManager.StorageHelper.GetAppFolder(), AppManager.SelectedServer.component);

                string UnifyDiscoveryFile = Path.Combine(ComponentFolderPath, "unify_discovery.json");
                
                if (AppManager.StorageHelper.FileExists(UnifyDiscoveryFile))
                {
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Loading unify_discovery.json from " + UnifyDiscoveryFile);

                    string jasonUnifyDiscovery = AppManager.StorageHelper.ReadFile(UnifyDiscoveryFile);

                    var mServerInformation = AppManager.SelectedServer;


                    if (!string.IsNullOrEmpty(jasonUnifyDiscovery))
                    {

                        var jsonNode = JObject.Parse(jasonUnifyDiscovery);

                        if (jsonNode != null)
                        {

                            AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] component = " + mServerInformation?.component.ToLower());
                            AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] AI_List.Count = " + mServerInformation?.AI_List.Count);
                            // The lookup uses the lower-cased component name, so AI_List entries
                            // must be keyed in lower case.
                            var offlineInfo = mServerInformation?.AI_List[mServerInformation?.component.ToLower()];
                            
                            // Read Sencha URL
                            if (jsonNode.GetValue("SenchaURL", StringComparison.OrdinalIgnoreCase) != null)
                            {
                                string senchaUrl = jsonNode.GetValue("SenchaURL", StringComparison.OrdinalIgnoreCase).ToString();
                                // An absolute URI is kept as given, and anything else is resolved
                                // against the component folder: "index.html" becomes the component
                                // folder plus index.html. An empty value leaves sencha_url as it
                                // was.
                                if (!string.IsNullOrEmpty(senchaUrl))
                                {

                                    Uri uriComponentInfoHtml;
                                    if (Uri.TryCreate(senchaUrl, UriKind.Absolute, out uriComponentInfoHtml))
                                    {
                                        offlineInfo.sencha_url = senchaUrl;    
                                    }
                                    else
                                    {
                                        offlineInfo.sencha_url = Path.Combine(ComponentFolderPath, senchaUrl);   
                                    }

                                }

                                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Sencha URL =" + offlineInfo.sencha_url);
                            }



                            

                            // The presence of AppDbMaxSize sets the limit and also turns export
                            // on; without it export is hidden. The value must convert to double or
                            // this throws.
                            if (jsonNode.GetValue("AppDbMaxSize", StringComparison.OrdinalIgnoreCase) != null)
                            {
                                AppManager.AppDB_Max_Size = (double)jsonNode.GetValue("AppDbMaxSize", StringComparison.OrdinalIgnoreCase);
                                AppManager.IsExportVisible = true;
                            }
                            else
                            {
                                AppManager.IsExportVisible = false;
                            }

                            // Stays -1 unless AppDB names a non-empty path, and that decides
                            // whether components are registered further down.
                            int cnnIndex = -1;
                            if (jsonNode.GetValue("AppDB", StringComparison.OrdinalIgnoreCase) != null)
                            {
                                // Dynamic DB creation 
                                string appDbPath = jsonNode.GetValue("AppDB", StringComparison.OrdinalIgnoreCase).ToString();

                                if (!string.IsNullOrEmpty(appDbPath))
                                {

                                    Uri uriComponentInfoHtml;
                                    // A relative path is resolved against the component folder.
                                    // The result is stored on the server information, on
                                    // AppManager.DBFilePath and on the offline entry before the
                                    // connection is created.
                                    if (!Uri.TryCreate(appDbPath, UriKind.Absolute, out uriComponentInfoHtml))
                                    {
                                        string FqAppDbPath = Path.Combine(ComponentFolderPath, appDbPath);
                                        mServerInformation.app_db_path = FqAppDbPath;
                                        AppManager.DBFilePath = FqAppDbPath;
                                    }
                                    else
                                    {
                                        mServerInformation.app_db_path = appDbPath;
                                        AppManager.DBFilePath = appDbPath;
                                    }
                                    
                                    offlineInfo.appdb_path = mServerInformation.app_db_path;
                                    cnnIndex = AppDBConnectionFactory.CreateConnection(mServerInformation.app_db_path);

                                }

                                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Connection Created For AppDB Path =" + appDbPath);
                            }

                            // Sqlite Connection
                            SqliteConnection AppDBConnection = AppDBConnectionFactory.GetConnection(cnnIndex);

                            List<QueryMetadata> queryList = new List<QueryMetadata>();

                            // If the metadata query fails, the error is only logged and queryList
                            // stays empty, which sends control to the single-component fallback
                            // below.
                            try
                            {
                                // CMP Fetch Sql for AppDB
                                queryList = await LocalDBHelper.GetQueryMetaData(AppDBConnection, queryList, "APPDB_CMP_FETCH");

                            }
                            catch (Exception ex)
                            {
                                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Failed to Execute APPDB_CMP_FETCH Exception " + ex.Message);
                            }

                            if (queryList.Count > 0)
                            {
                                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Query_List Count " + queryList.Count);
                                foreach (QueryMetadata QueryMetadata in queryList)
                                {
                                    // QueryType S, in any case, reads rows into offlineInfo; every
                                    // other type writes offlineInfo back to the database.
                                    if (QueryMetadata.QueryType.Equals("S", StringComparison.OrdinalIgnoreCase))
                                        await LocalDBHelper.FectchObjectFromDb(AppDBConnection, offlineInfo, QueryMetadata, null);
                                    else
                                        await LocalDBHelper.UpdateObjectToDb(AppDBConnection, offlineInfo, QueryMetadata, null);
                                }

                                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] cmp_List Count " + offlineInfo?.cmp_lst?.Count);

                            }
                            else
                            {
                                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Adding InitComponent Alone to OfflineInfo ");
                                // Without query metadata, the list gets one entry for the selected
                                // component, so registration still has a component to attach.
                                offlineInfo?.cmp_lst.Add(new ComponentInfo { cmp_name = AppManager.SelectedServer?.component });
                            }

                            

                            // Components are attached only when the list is non-empty and a
                            // connection was created here; with no AppDB path this is skipped even
                            // if the list was filled.
                            if (offlineInfo?.cmp_lst.Count() > 0 && cnnIndex != -1)
                            {
                                AppDBConnectionFactory.AddCmpToConnection(cnnIndex, offlineInfo?.cmp_lst);
                            }
                            else
                            {
                                AppManager.Timber.Log(LogSeverity.DEBUG, "OfflineHelper.OfflineInit Connection not saved againt Index Cmp_List is null");
                            }

                            // The loaded settings remain on AppManager and the server information,
                            // so only the local references are dropped here.
                            offlineInfo = null;
                            AppDBConnection = null;
                            queryList = null;
                        }
                    }

                }else
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] "+ UnifyDiscoveryFile +" Not Exists "  );


                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Ends");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "[OfflineHelper.OfflineInit] Exception" + ex.StackTrace);
                throw ex;
            }
        }

        private void ExecuteMeta()
        {
            

            try
            {
                AppManager.GetAppManager().BeginExecution();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
