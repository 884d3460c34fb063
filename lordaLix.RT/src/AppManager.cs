/*
 * Holds the app-wide runtime state: many static settings and platform helpers, plus one current
 * AppManager instance in Me. GetAppManager(Context) replaces that instance, and the other static
 * getters hand it out. The instance keeps endpoint URLs, a message list, a key/value store, user
 * preferences, and one shared SQLite command and transaction. BeginExecution opens the command and
 * transaction, ExecuteQuery or ExecuteQueryAsync use them, and EndExecution or TrancRollback close
 * them. Service calls are logged to task_details through SystemDBConnection under the id from
 * CreateRequestID and read back through the Get methods. IsTokenExpired checks the loaded OAuth
 * account and, when none is loaded, rebuilds it through LastLogin_Initization from the key store
 * and preferences.
 */
using Android.Locations;
using Android.Webkit;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Library.Utils;
using lordaLix.RT.Native.Utils;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace lordaLix.RT
{
    /// <summary>
    /// One object plays several roles: IMessage for the message list, ITaskDetails for the
    /// task_details log, and IManager. GetMessasgeManager, GetTaskObject and GetAppManager
    /// therefore all hand out the same Me.
    /// </summary>
    public class AppManager : IManager, IMessage, ITaskDetails
    {
        public static string UserDesc = string.Empty;
        public static NotificationDetails_VM notifdetails;
        public static string DeviceID { get; set; }
        public static bool IsScannerEnabled { get; set; }
        public static string ScanType { get; set; }
        public static bool FCMInitialization { get; set; } = false;
        public static string DBFilePath  { get; set; }
        public static string CSVFilePath { get; set; }
        public static double AppDB_Max_Size { get; set; }
        public static string ExportFileType { get; set; }
        public static bool ServerTrace { get; set; } = false;
        public static bool bDBCreate { get; set; } = false;
        public static IList<Location> location_List { get; set; }
        public static bool locationprocess { get; set; } = false;

        public static bool Gps_location_first { get; set; } = true;
        public static bool IsLocationAlways { get; set; } = false;

        private static bool _ReportView = false;
        public static bool ReportView
        {
            get { return _ReportView; }
            set { _ReportView = value; }
        }

        private static bool _Secure = true;
        public static bool Secure {
            get { return _Secure; }
            set { _Secure = value; }
        }

        private static bool _IsAppKilled = false;
        public static bool IsAppKilled
        {
            get { return _IsAppKilled; }
            set { _IsAppKilled = value; }
        }

        private static bool _AutoLogin = true;
        public static bool AutoLogin
        {
            get { return _AutoLogin; }
            set { _AutoLogin = value; }
        }

        public static string Shortcut { get; set; }
        public static string r_tid { get; set; }
        public static int AUTOLOGOUT_IN_MINS { get; set; } = 0;
        public static string Anonymous_User { get; set; }
        public static string amr { get; set; }

        public static string reportURL { get; set; }
        public static string filePath { get; set; }
        public static WebView WebView1 { get; set; }
        public static string RNS_APP_ID { get; set; }

        public static int AlertBeforeAutoLogout { get; set; } = 1;

        public static string Current_Activity { get; set; }
        public static string FCM_MsgNo { get; set; }
        public static bool DefLogInfo { get; set; } = true;

        public static string SenchaVersion { get; set; }
        public static string appctxt_version { get; set; }
        public static string FCM_User { get; set; }
        public static bool ReceiveCurrentUserNotificationOnly { get; set; } = false;

        public static int GeoTrack_Interval { get; set; }
        public static bool Is_GeoTracker_running { get; set; } = false;

        /// <summary>
        /// Creates an instance with no context and an empty whitelist. It is not stored in Me, so
        /// no static getter ever returns it.
        /// </summary>
        public AppManager()
        {
        }

        /// <summary>
        /// Each call replaces the single shared instance held in Me and resets its whitelist to
        /// allow about:blank and the files under the app's storage only.
        /// </summary>
        private AppManager(Context UserContext)
        {
            ObjUserContext = UserContext;
            BaseWhitelist?.Clear();
            BaseWhitelist?.Add(new Uri("about:blank"));  // by default allow reports with blank pages
            // StorageHelper is static and read only here, so SetStorage must run before
            // GetAppManager(Context). Otherwise the whitelist holds just about:blank until the
            // next instance is built.
            if (StorageHelper != null)
            {
                BaseWhitelist?.Add(new Uri("file://" + StorageHelper.InternalStorage + "/"));  // and the app's own offline apps, loaded offline and online
            }
        }


        public string UserDefaultsResponse
        {
            get;
            set;
        }

        /// <summary>
        /// Messages belong to the instance, so replacing Me through GetAppManager(Context) starts
        /// with an empty list.
        /// </summary>
        private List<Message> ObjMsgList = new List<Message>();

        public static string ReportFilePath { get; set; }

        public static bool IsCameraSource { get; set; }

        public static bool isappbackground { get; set; }

        public static PluginRequest FileBrowse_plugin { get; set; }

        public static string FireBaseToken { get; set; }

        /// <summary>
        /// Stays NATIVE until SetBackButtonConfig changes it. Like the other instance fields, it
        /// goes back to NATIVE when Me is replaced.
        /// </summary>
        private BackButtonConfig backButtonConfig = BackButtonConfig.NATIVE;

        /// <summary>
        /// Filled by the context constructor. Entries callers add later are lost when a new
        /// instance replaces Me.
        /// </summary>
        public System.Collections.Generic.List<Uri> BaseWhitelist = new System.Collections.Generic.List<Uri>();

        public static bool IsMasterPageLoaded { get; set; }

        public Type ResourceId
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the static id last made by CreateRequestID, so every instance sees the same value.
        /// It is empty until CreateRequestID first runs.
        /// </summary>
        public string RequestId
        {
            get
            {
                return sRequestId;
            }
        }
        private bool IsLineaProScan { get; set; }

        private bool IsVoiceOutMsg { get; set; }

        private bool IsDebugEnabled { get; set; }

        public string ServiceURL
        {
            get;
            set;
        }
        public OAuthAccount_VM OAuthAccount
        {
            get;
            set;
        }

        public static bool NFCActivity { get; set; } = false;
        public static bool NFCFlag { get; set; } = false;
        public bool IsReportPageActive { get; set; } = false;
        public bool IsReportPageError { get; set; } = false;
        public bool IsBiometricsEnabled { get; set; } = false;
        public bool IsSyncRequired { get; set; } = false;
        public static IFaceIDHelper FaceIDHelper { get; set; }

        private bool IsDebugRecordEnabled { get; set; }

        public string sWebServerURL { get; set; }

        public static bool IsNetworkConected { get; set; }

        public static string utcTime { get; set; }

        public static TaskCompletionSource<bool> PrintUTCTask { get; set; }

        public static TaskCompletionSource<bool> PrintResultTask { get; set; }

        public void SetBackButtonConfig(BackButtonConfig config)
        {
            backButtonConfig = config;
        }

        public BackButtonConfig GetBackButtonConfig()
        {
            return backButtonConfig;
        }
        /// <summary>
        /// Shared by every instance. StoreTaskData skips its writes while this is null, and both
        /// StoreTaskData and ReadTaskData lock on this object, so task_details access through them
        /// runs one call at a time.
        /// </summary>
        public static SqliteConnection SystemDBConnection
        {
            get;
            set;
        }

        private string _CurrentCallbackId { get; set; }

        public Dictionary<string, string> BaseSqlQuery
        {
            get;
            set;
        }

        /// <summary>
        /// Makes a fresh GUID string on every call and keeps it as the current id.
        /// GetCurrentCallbackId returns that last value, or null before the first call. The id
        /// lives on the instance, so it does not survive a new GetAppManager(Context).
        /// </summary>
        public string GenerateCallbackId()
        {
            Random rnd = new Random();
            _CurrentCallbackId = System.Guid.NewGuid().ToString();
            return _CurrentCallbackId;
        }

        public string GetCurrentCallbackId()
        {
            return _CurrentCallbackId;
        }

        public static bool Service_response { get; set; } = false;

        private string sSecurityURL = System.String.Empty;

        private string sBaseURL = System.String.Empty;

        private string sSenchaURL = System.String.Empty;

        private string sServiceURL = System.String.Empty;

        /// <summary>
        /// Backs the key/value Add, Get and Remove methods. It belongs to the instance, so its
        /// contents go away when Me is replaced.
        /// </summary>
        private Dictionary<string, object> ObjDataStore = new Dictionary<string, object>();
        public static string pdf_FileName { get; set; }

        public static string DocFolderPath { get; set; }

        public static string autoacrippath { get; set; }

        /// <summary>
        /// Most methods here call Timber.Log without a null check, StoreTaskData being the
        /// exception. SetTimber has to run before them, or the logging call itself throws
        /// NullReferenceException.
        /// </summary>
        public static ITimber Timber { get; private set; }
        public static void SetTimber(ITimber TimberHelper)
        {
            Timber = TimberHelper;
        }

        public static IPreferenceManager PrefManager { get; private set; }
        public static void SetPrefManager(IPreferenceManager PrefHelper)
        {
            PrefManager = PrefHelper;
        }

        public static IKeygaurdManager KeygaurdManager { get; private set; }
        public static void SetKeygaurdManager(IKeygaurdManager KeygaurdHelper)
        {
            KeygaurdManager = KeygaurdHelper;
        }

        /// <summary>
        /// LastLogin_Initization reads this helper. Without SetKeyManager, its first key-store
        /// access throws inside its try, and it returns null.
        /// </summary>
        public static IKeyStoreManager KeyStoreManager { get; private set; }
        public static void SetKeyManager(IKeyStoreManager KeyStoreHelper)
        {
            KeyStoreManager = KeyStoreHelper;
        }

        public static IStoragePath StorageHelper { get; private set; }
        public static void SetStorage(IStoragePath Storage)
        {
            StorageHelper = Storage;
        }
        public static IFCMHelper FCMHelper { get; private set; }
        public static void SetFCM(IFCMHelper iFCMHelper)
        {
            FCMHelper = iFCMHelper;
        }

        public static IZip ZipHelper { get; private set; }

        public static void SetZip(IZip Zip)
        {
            ZipHelper = Zip;
        }

        public static INetworkConnection NetworkHelper { get; private set; }

        public static void SetNetwork(INetworkConnection network)
        {
            NetworkHelper = network;
        }

        public static IActivityHelper ActivityHelper { get; private set; }

        public static void SetActivityHelper(IActivityHelper _ActivityHelper)
        {
            ActivityHelper = _ActivityHelper;
        }

        public static IGeoTracker GeoTracker { get; set; }

        public static void SetGeoTracker(IGeoTracker tracker)
        {
            GeoTracker = tracker;
        }

        /// <summary>
        /// Combines the Personal special folder, a Databases subfolder and the name, without
        /// creating anything on disk. For "lordaLix.db3" the result is
        /// &lt;Personal&gt;/Databases/lordaLix.db3. StoreTaskData creates the folder before opening
        /// the file.
        /// </summary>
        public string GetDBPath(string dbName)
        {
            string dbPath = string.Empty;
            string folderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Databases");
            dbPath = System.IO.Path.Combine(folderPath, dbName);
            return dbPath;
        }

        /// <summary>
        /// Returns Me through the ITaskDetails interface. The result is null until
        /// GetAppManager(Context) has run once.
        /// </summary>
        public static ITaskDetails GetTaskObject()
        {
            return Me as ITaskDetails;
        }

        public static BPCDetails Default_BpcDetails { get; set; }

        public static List<BPCDetails> NLP_BPC_Details { get; set; } = new List<BPCDetails>();

        public static bool IsOffline { get; set; } = false;

        public static bool IsOnlineLogin { get;set; } = false;

        public static ServerInformation_VM SelectedServer { get; set; } = null;
        public static ServerInformation_VM ServerInfo_VM { get; set; } = null;
        public static LoginHistory LastLoginDetails { get; set; }
        public static double gpsaccuracy = 50.0;
        public static int gpstimeoutinsecs = 10;
        public static bool IsReportPlugin = false;
        /// <summary>
        /// 2 × 1024 × 1024 = 2097152 bytes.
        /// </summary>
        public static long MAX_LOG_FILE_SIZE { get; set; } = 2097152; // 2MB

        public static PluginRequest request = null;
        public static bool IsSSRSReport = false;
        public static bool IsViewDocsInline = false;

        public static bool IsPDFJSEnabled = false;

        public static FCM_Msg FCM_Notify = new FCM_Msg();
        public static Notification_VM FCM_ACTION_SVC = new Notification_VM();

        public static bool IsLogout { get; set; } = false;

        public static bool AlertLogout { get; set; } = true;

        public static int TrackerMinInterval { get; set; } = 3;

        public static int TrackerMaxInterval { get; set; } = 5;

        public static SAF_helper fileSerciceHelper = new SAF_helper();

        public static bool IsExportVisible = false;
        public static CancellationTokenSource cancellationtoken = null;
        public static bool isLanguageSwitch = false;
        public static bool Continue_Tracking = false;

        public static bool IsCompressed {
            get;
            set;
        } = false;

        public static float Device_Width = 0f;
        public static float Device_Height = 0f;
        public static string tempMetaFile = string.Empty;
        public static string Temp_AppDB = string.Empty;
        public static int ClientTimeOutInMS = 0;
        public static float UPS = 0f;
        public static float DNS = 0f;
        public static string NTSpeed = string.Empty;
        public static string AppCrashDatas = string.Empty;
        /// <summary>
        /// Each call builds a new instance and overwrites Me. The old instance's URLs, messages,
        /// stored values, OAuthAccount, preferences and any open command or transaction are
        /// dropped. Static fields, including sRequestId, carry over.
        /// </summary>
        public static AppManager GetAppManager(Context UserContext)
        {
            Me = new AppManager(UserContext);
            return Me;
        }
        /// <summary>
        /// Returns the current instance without creating one. The result is null before the first
        /// GetAppManager(Context).
        /// </summary>
        public static AppManager GetAppManager()
        {
            return Me;
        }
        public static IMessage GetMessasgeManager()
        {
            return Me;
        }
        /// <summary>
        /// The as cast yields Me when the instance implements IDataCache and null otherwise,
        /// including when Me itself is null.
        /// </summary>
        public static IDataCache GetCacheManager()
        {
            return Me as IDataCache;
        }
        /// <summary>
        /// The current instance. It is written only by GetAppManager(Context).
        /// </summary>
        private static AppManager Me = null;
        private static string sRequestId = System.String.Empty;
        /// <summary>
        /// Shared by BeginExecution, ExecuteQuery, ExecuteQueryAsync, EndExecution and
        /// TrancRollback. Only one batch can be open per instance, because a second BeginExecution
        /// overwrites both fields.
        /// </summary>
        private Mono.Data.Sqlite.SqliteCommand command;
        private Mono.Data.Sqlite.SqliteTransaction tran;

        /// <summary>
        /// Get base URL
        /// </summary>
        public string GetBaseURL()
        {
            return sBaseURL;
        }

        /// <summary>
        /// set base URL
        /// </summary>
        /// <param name="BaseUrl"></param>
        public void SetBaseURL(string BaseUrl)
        {
            sBaseURL = BaseUrl;
        }


        /// <summary>
        /// set Security URL
        /// </summary>
        /// <param name="SecurityURL"></param>
        public void SetSecurityURL(string SecurityURL)
        {
            sSecurityURL = SecurityURL;
        }

        /// <summary>
        /// Get security URL
        /// </summary>
        public string GetSecurityURL()
        {
            return sSecurityURL;
        }

        /// <summary>
        /// set Sencha URL
        /// </summary>
        public void SetSenchaURL(string senchaUrl)
        {
            sSenchaURL = senchaUrl;
        }

        public string GetSenchaURL()
        {
            return sSenchaURL;
        }

        /// <summary>
        /// set service URL
        /// </summary>
        /// <param name="ServiceURL"></param>
        public void SetServiceURL(string ServiceURL)
        {
            sServiceURL = ServiceURL;
        }

        /// <summary>
        /// Get service URL
        /// </summary>
        public string GetServiceURL()
        {
            return sServiceURL;
        }

        /// <summary>
        /// get the reference of the user context on which base AppManager is created
        /// </summary>
        public Context GetUserContext()
        {
            return ObjUserContext;
        }
        /// <summary>
        /// get the reference of AppManager
        /// </summary>
        public IMessage GetMessageObject()
        {
            return this;
        }

        public void ClearMessages()
        {
            ObjMsgList.Clear();
        }

        /// <summary>
        /// Appends to the instance's message list, keeping duplicates and arrival order for
        /// RenderMessages. This overload is separate from Add(string, Object), which writes the
        /// key/value store instead.
        /// </summary>
        public void Add(String sMessageCode, String MsgDesc, String bsErrorSource, String MsgCorrectiveAction, String MsgSeverity)
        {
            try
            {
                ObjMsgList.Add(new Message(sMessageCode, MsgDesc, bsErrorSource, MsgCorrectiveAction, MsgSeverity));
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Counts the messages added since the last ClearMessages or since this instance was
        /// created.
        /// </summary>
        public int GetNumMessages()
        {
            int i = 0;
            try
            {
                i = ObjMsgList.Count();
            }
            catch (Exception e)
            {
                throw e;
            }
            return i;
        }

        /// <summary>
        /// Returns a new array, so later Add or ClearMessages calls do not change an array already
        /// handed out.
        /// </summary>
        public Message[] RenderMessages()
        {
            try
            {
                return ObjMsgList.ToArray();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Opens a batch on the database of the selected server's component. Every later
        /// ExecuteQuery or ExecuteQueryAsync runs through the command created here until
        /// EndExecution commits or TrancRollback rolls back. SelectedServer must be set first;
        /// otherwise the null access throws and is rethrown.
        /// </summary>
        public void BeginExecution()
        {
            try
            {
                var conn = AppDBConnectionFactory.GetConnection(AppManager.SelectedServer.component);
                command = conn.CreateCommand();
                // The transaction is attached to the command, so every statement run through it
                // commits or rolls back together.
                tran = conn.BeginTransaction();
                command.Transaction = tran;
                System.Console.WriteLine("Download script Started");
            }
            catch (SqliteException sqlEx)
            {
                // A SqliteException is rethrown as a plain Exception carrying only its message.
                // Callers of these methods therefore cannot catch SqliteException itself.
                throw new Exception(sqlEx.Message);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Works like the parameterless overload but takes the component name directly instead of
        /// reading it from SelectedServer.
        /// </summary>
        public void BeginExecution(string Component)
        {
            try
            {
                var conn = AppDBConnectionFactory.GetConnection(Component);
                command = conn.CreateCommand();
                tran = conn.BeginTransaction();
                command.Transaction = tran;
                System.Console.WriteLine("Download script Started");
            }
            catch (SqliteException sqlEx)
            {
                throw new Exception(sqlEx.Message);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Commits the open transaction if there is one, then disposes the command and clears both
        /// fields. After TrancRollback, tran is already null, so this call only disposes the
        /// command. A second call does nothing, because both checks skip.
        /// </summary>
        public void EndExecution()
        {
            try
            {
                if (tran != null)
                {
                    tran.Commit();
                    System.Console.WriteLine("Download script commited");
                    tran = null;
                }
                // The command is disposed even when no transaction was open. It is then nulled, so
                // a later ExecuteQuery fails rather than running on a disposed command.
                if (command != null)
                {
                    System.Console.WriteLine("command disposed ");
                    command.Dispose();
                }
                command = null;
            }
            catch (SqliteException sqlEx)
            {
                throw new Exception(sqlEx.Message);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs one statement through the command opened by BeginExecution. It returns true on
        /// success and otherwise throws, so it never returns false. Before BeginExecution or after
        /// EndExecution, command is null and the NullReferenceException is rethrown.
        /// </summary>
        public bool ExecuteQuery(string Query)
        {
            bool RESULT = false;
            try
            {
                command.CommandText = Query;
                int result = command.ExecuteNonQuery();
                Timber.Log(LogSeverity.DEBUG, "  [AppManager.ExecuteQueryAsync]  No of Rows: " + result);
                RESULT = true;
            }
            catch (SqliteException sqlEx)
            {
                throw new Exception(sqlEx.Message);
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return RESULT;
        }

        /// <summary>
        /// Runs the statement on a thread-pool thread and reports through a TaskCompletionSource.
        /// The task ends true, or faults with the original exception after logging it. Each call
        /// writes CommandText on the one shared command, so each returned task should complete
        /// before the next call.
        /// </summary>
        public Task<bool> ExecuteQueryAsync(string Query)
        {
            TaskCompletionSource<bool> QueryCompletion = new TaskCompletionSource<bool>();
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        command.CommandText = Query;
                        int result = command.ExecuteNonQuery();
                        Timber.Log(LogSeverity.DEBUG, "  [AppManager.ExecuteQueryAsync]  No of Rows: " + result);
                        QueryCompletion.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        Timber.Log(LogSeverity.ERROR, "[AppManager.ExecuteQueryAsync] Exception ", ex);
                        QueryCompletion.SetException(ex);
                    }
                });
            }
            catch (SqliteException sqlEx)
            {
                // Only failures in scheduling Task.Run arrive here. Errors from the query itself
                // reach the returned task through SetException.
                throw new Exception(sqlEx.Message);
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return QueryCompletion.Task;
        }

        /// <summary>
        /// Rolls back and clears tran when one is open, and otherwise does nothing. The command
        /// field stays set, so EndExecution is what disposes it.
        /// </summary>
        public void TrancRollback()
        {
            try
            {
                if (tran != null)
                {
                    tran.Rollback();
                    tran = null;
                    System.Console.WriteLine("Download script Rollback");
                }
            }
            catch (SqliteException sqlEx)
            {
                throw new Exception(sqlEx.Message);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Concatenates without checking slashes. A base of /app gives /app/images/, a base ending
        /// in / gives a double slash, and an unset base gives /images/.
        /// </summary>
        public string ImageBaseURL()
        {
            return sBaseURL + "/images/";
        }

        /// <summary>
        /// Stores the new GUID in the static sRequestId, so it is shared across instances. It stays
        /// the RequestId used by InsertTaskRequestData until the next call.
        /// </summary>
        public string CreateRequestID()
        {
            try
            {
                sRequestId = System.Guid.NewGuid().ToString();
            }
            catch (Exception e)
            {
                throw e;
            }

            return sRequestId;
        }

        /// <summary>
        /// Created lazily on first read. After SetUserPreferences(null), the next read creates a
        /// fresh, empty object.
        /// </summary>
        public UserPreferences GetUserPreferences()
        {
            if (ObjUserPreferences == null)
            {
                ObjUserPreferences = new UserPreferences();
            }
            return ObjUserPreferences;
        }
        public void SetUserPreferences(UserPreferences ObjUserPreferences)
        {
            this.ObjUserPreferences = ObjUserPreferences;
        }

        private Context ObjUserContext;
        private UserPreferences ObjUserPreferences;

        /// <summary>
        /// These flags and the debug options below live on the instance and start false.
        /// GetDebugRecordOption decides whether StoreTaskData also writes the recording database.
        /// </summary>
        public void SetLineaProScan(bool IsLineaProScan)
        {
            this.IsLineaProScan = IsLineaProScan;
        }

        public bool GetLineaProScan()
        {
            return IsLineaProScan;
        }

        public void SetVoiceOutMsg(bool IsVoiceOutMsg)
        {
            this.IsVoiceOutMsg = IsVoiceOutMsg;
        }

        public bool GetVoiceOutMsg()
        {
            return IsVoiceOutMsg;
        }

        public void SetDebugRecordOption(bool IsDebugRecordEnabled)
        {
            this.IsDebugRecordEnabled = IsDebugRecordEnabled;
        }

        public bool GetDebugRecordOption()
        {
            return IsDebugRecordEnabled;
        }

        public void SetDebugOption(bool IsDebugEnabled)
        {
            this.IsDebugEnabled = IsDebugEnabled;
        }

        public bool GetDebugOption()
        {
            return IsDebugEnabled;
        }

        #region ITaskDetails
        /// <summary>
        /// Stores a service call's request under the current RequestId in the System database's
        /// task_details (read by DebugPage) and, while recording is on (GetDebugRecordOption), also
        /// in the recording database GetDBPath("lordaLix.db3") that the Record / Mail Database
        /// entry mails.
        /// </summary>
        public bool InsertTaskRequestData(string sUI, string sTask, string sTaskRequest)
        {
            // The row is keyed by the static RequestId, which is empty unless CreateRequestID ran
            // first. request_time holds local DateTime ticks, which GetTaskData sorts on. The
            // response columns stay null until InsertTaskResponseData fills them.
            return StoreTaskData("INSERT INTO task_details (request_id, ui, task, request, request_time) VALUES (@request_id, @ui, @task, @request, @request_time)",
                new Dictionary<string, object> { { "@request_id", RequestId }, { "@ui", sUI ?? string.Empty }, { "@task", sTask }, { "@request", sTaskRequest }, { "@request_time", DateTime.Now.Ticks } });
        }

        /// <summary>
        /// Completes the latest stored request of this UI and task with its response. A call made
        /// outside a UI is kept under the empty UI name, so that DebugPage can list it.
        /// </summary>
        public bool InsertTaskResponseData(string sUI, string sTask, string sTaskResponse)
        {
            // The subquery picks the row with the highest rowid for this UI and task, which is the
            // most recently inserted one. If no row matches, nothing changes but true is still
            // returned. A null sTask is bound as DBNull, and task = NULL matches no row.
            return StoreTaskData("UPDATE task_details SET response = @response, response_time = @response_time WHERE rowid = (SELECT MAX(rowid) FROM task_details WHERE ui = @ui AND task = @task)",
                new Dictionary<string, object> { { "@ui", sUI ?? string.Empty }, { "@task", sTask }, { "@response", sTaskResponse }, { "@response_time", DateTime.Now.Ticks } });
        }

        /// <summary>
        /// Returns rows newest first, since request_time holds ticks that grow with time. A null ui
        /// or task is bound as DBNull and yields an empty list.
        /// </summary>
        public List<Task_Details> GetTaskData(string ui, string task)
        {
            return ReadTaskData("SELECT request_id, ui, task, request, response, request_time, response_time FROM task_details WHERE ui = @ui AND task = @task ORDER BY request_time DESC", ui, task);
        }

        /// <summary>
        /// Each returned item carries only ui; the other fields keep the defaults Task_Details
        /// gives them.
        /// </summary>
        public List<Task_Details> GetAllUIs()
        {
            return ReadTaskData("SELECT DISTINCT ui FROM task_details ORDER BY ui", null, null);
        }

        /// <summary>
        /// Returns one item per distinct task of that UI, each carrying only ui and task.
        /// </summary>
        public List<Task_Details> GetTasks(string sUI)
        {
            return ReadTaskData("SELECT DISTINCT ui, task FROM task_details WHERE ui = @ui ORDER BY task", sUI, null);
        }

        /// <summary>
        /// Writes to the System database first, under its lock, then repeats the same statement on
        /// the recording database when recording is on. Any exception in either step is logged and
        /// turned into false. A false result can therefore also mean the System row was written but
        /// the recording copy failed.
        /// </summary>
        private bool StoreTaskData(string Query, Dictionary<string, object> Params)
        {
            try
            {
                if (SystemDBConnection == null)
                {
                    return false;
                }
                // Locking on the connection object serializes these writes with ReadTaskData and
                // other StoreTaskData calls that lock the same object.
                lock (SystemDBConnection)
                {
                    RunTaskQuery(SystemDBConnection, Query, Params);
                }
                // The recording database gets a new connection on each call, closed by the using
                // block. This part runs outside the lock.
                if (GetDebugRecordOption())
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(GetDBPath("lordaLix.db3")));
                    using (var RecordConnection = new SqliteConnection("Data Source=" + GetDBPath("lordaLix.db3")))
                    {
                        RecordConnection.Open();
                        // The table is created on first use, so the recording file needs no setup.
                        // Its columns cover every column the INSERT and UPDATE above name, so both
                        // run unchanged here.
                        RunTaskQuery(RecordConnection, "CREATE TABLE IF NOT EXISTS task_details (request_id TEXT, ui TEXT, task TEXT, request TEXT, response TEXT, request_time INTEGER, response_time INTEGER)", null);
                        RunTaskQuery(RecordConnection, Query, Params);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Timber?.Log(LogSeverity.Error, "[AppManager.StoreTaskData] Exception ", ex);
                return false;
            }
        }

        /// <summary>
        /// A null Params dictionary means no parameters. Each null value is bound as DBNull, so
        /// SQLite stores NULL.
        /// </summary>
        private static void RunTaskQuery(SqliteConnection Connection, string Query, Dictionary<string, object> Params)
        {
            using (var Command = Connection.CreateCommand())
            {
                Command.CommandText = Query;
                foreach (var Param in Params ?? new Dictionary<string, object>())
                {
                    Command.Parameters.AddWithValue(Param.Key, Param.Value ?? DBNull.Value);
                }
                Command.ExecuteNonQuery();
            }
        }

        private List<Task_Details> ReadTaskData(string Query, string ui, string task)
        {
            List<Task_Details> TaskList = new List<Task_Details>();
            lock (SystemDBConnection)
            {
                using (var Command = SystemDBConnection.CreateCommand())
                {
                    Command.CommandText = Query;
                    Command.Parameters.AddWithValue("@ui", (object)ui ?? DBNull.Value);
                    Command.Parameters.AddWithValue("@task", (object)task ?? DBNull.Value);
                    using (var Reader = Command.ExecuteReader())
                    {
                        while (Reader.Read())
                        {
                            Task_Details Item = new Task_Details();
                            for (int i = 0; i < Reader.FieldCount; i++)
                            {
                                object Value = Reader.IsDBNull(i) ? null : Reader.GetValue(i);
                                switch (Reader.GetName(i))
                                {
                                    case "request_id": Item.requestId = (string)Value; break;
                                    case "ui": Item.ui = (string)Value; break;
                                    case "task": Item.task = (string)Value; break;
                                    case "request": Item.request = (string)Value; break;
                                    case "response": Item.response = (string)Value; break;
                                    // NULL times become 0, such as the response_time of a request
                                    // with no response yet.
                                    case "request_time": Item.requestTime = Convert.ToInt64(Value ?? 0L); break;
                                    case "response_time": Item.responseTime = Convert.ToInt64(Value ?? 0L); break;
                                }
                            }
                            TaskList.Add(Item);
                        }
                    }
                }
            }
            return TaskList;
        }
        #endregion
        /// <summary>
        /// One id for the whole process, shared by all instances and created lazily by
        /// GetXCorrelationID.
        /// </summary>
        private static string xCorrelationID = string.Empty;

        /// <summary>
        /// To generate an automatic UUID X-Correlation ID, which passed along with all X-Requests
        /// </summary>
        /// <param name="_xCorrelationID"></param>
        public static void SetXCorrelationID(string _xCorrelationID = "")
        {
            xCorrelationID = _xCorrelationID;
        }
        /// <summary>
        /// To Get X-Correlation ID
        /// </summary>
        public static string GetXCorrelationID()
        {
            if (string.IsNullOrEmpty(xCorrelationID))
            {
                xCorrelationID = System.Guid.NewGuid().ToString();
            }
            return xCorrelationID;
        }

        public static string Log_Severity = string.Empty;
        /// <summary>
        /// Overwrites an existing key and adds a new one. A null key makes the Dictionary throw
        /// ArgumentNullException, which is rethrown.
        /// </summary>
        public void Add(string Key, Object Value)
        {
            try
            {
                if (ObjDataStore.ContainsKey(Key))
                {
                    ObjDataStore[Key] = Value;
                }
                else
                {
                    ObjDataStore.Add(Key, Value);
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value, so the
        /// result cannot tell the two apart.
        /// </summary>
        public Object Get(string Key)
        {
            Object ReturnValue = null;
            try
            {
                if (ObjDataStore.ContainsKey(Key))
                {
                    ReturnValue = ObjDataStore[Key];
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return ReturnValue;
        }

        /// <summary>
        /// Removing an absent key does nothing; a null key throws.
        /// </summary>
        public void Remove(string Key)
        {
            try
            {
                ObjDataStore.Remove(Key);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns false when no manager exists and true when any step throws, so a false result does not
        /// prove the token is valid. ExpiryTime is compared against DateTime.Now.Ticks, so it must
        /// hold local-time ticks, not milliseconds or UTC ticks.
        /// </summary>
        public static bool IsTokenExpired()
        {
            bool RESULT = false;

            try
            {

                if (AppManager.GetAppManager() != null)
                {
                    if (AppManager.GetAppManager().OAuthAccount != null)
                    {
                        // The test is strict, so an ExpiryTime equal to DateTime.Now.Ticks still
                        // counts as valid.
                        if (AppManager.GetAppManager().OAuthAccount.ExpiryTime < System.DateTime.Now.Ticks)
                        {
                            RESULT = true;
                        }
                        else
                        {
                            RESULT = false;
                        }
                    }
                    else
                    {
                        // When no account is loaded yet, the last sign-in is rebuilt from secure
                        // storage. If nothing is stored, LastLogin_Initization returns null and
                        // the next line throws; the catch then logs it and the method returns
                        // true.
                        Timber.Log(LogSeverity.DEBUG, "[AppManager.IsTokenExpired] AppManager.GetAppManager().OAuthAccount creation is INTIATED ");
                        // The rebuilt account is stored on the instance, so later calls compare
                        // against it directly and skip this branch.
                        AppManager.GetAppManager().OAuthAccount = LastLogin_Initization();
                        Timber.Log(LogSeverity.DEBUG, "[AppManager.IsTokenExpired] AppManager.GetAppManager().OAuthAccount access token loaded: " + AppManager.GetAppManager().OAuthAccount.Properties.ContainsKey(AppConstants.OAUTH_ACCESS_TOKEN_KEY));
                        if (AppManager.GetAppManager().OAuthAccount.ExpiryTime < System.DateTime.Now.Ticks)
                        {
                            Timber.Log(LogSeverity.DEBUG, "[AppManager.IsTokenExpired] IsTokenExpired = true ");
                            RESULT = true;
                        }
                        else
                        {
                            Timber.Log(LogSeverity.DEBUG, "[AppManager.IsTokenExpired] IsTokenExpired = false ");
                            RESULT = false;
                        }
                    }
                }
                else
                {
                    Timber.Log(LogSeverity.DEBUG, "[AppManager.IsTokenExpired] AppManager.GetAppManager() is NULL ");
                }
            }
            catch (System.Exception ex)
            {
                RESULT = true;
                Timber.Log(LogSeverity.ERROR, "[AppManager.IsTokenExpired] Exception ", ex);
            }
            return RESULT;
        }

        public static OAuthAccount_VM LastLogin_Initization()
        {
            Dictionary<string, string> tokenProperties = new Dictionary<string, string>();
            OAuthAccount_VM RESULT = null;
            try
            {
                // The access token read from the key store decides whether anything is rebuilt. An
                // empty or missing token returns null.
                if (!String.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                {
                    // Called only to set the static r_tid and amr from the token's claims; the
                    // returned name is discarded.
                    GetTenantID(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken"));
                    Timber.Log(LogSeverity.DEBUG, "[AppManager.LastLogin_Initization ] AccessToken Available In Acc_Store");
                    // If the ExpiryTimeTicks preference lookup gives null or text that
                    // double.Parse rejects, the throw lands in the catch before RESULT is set, and
                    // null is returned.
                    Timber.Log(LogSeverity.DEBUG, "[AppManager.LastLogin_Initization] Accesstoken Expiry Time " + new DateTime(Convert.ToInt64(double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString()))));

                    tokenProperties.Add(AppConstants.OAUTH_ACCESS_TOKEN_KEY, AppManager.KeyStoreManager.Get_AccountInfo("AccessToken"));
                    tokenProperties.Add(AppConstants.OAUTH_TOKEN_TYPE_KEY, AppManager.KeyStoreManager.Get_AccountInfo("TokenType"));
                    tokenProperties.Add(AppConstants.OAUTH_EXPIRY_TIME_MS_KEY, AppManager.KeyStoreManager.Get_AccountInfo("ExpiryTime"));

                    RESULT = new OAuthAccount_VM(AppManager.KeyStoreManager.Get_AccountInfo("UserName"), tokenProperties);
                    // The expiry later used by IsTokenExpired comes from the key store's
                    // ExpiryTimeTicks. The check below reads the preference of the same name, and
                    // the two are parsed separately.
                    RESULT.ExpiryTime = double.Parse(AppManager.KeyStoreManager.Get_AccountInfo("ExpiryTimeTicks").ToString());
                    // This comparison only logs. The account is returned whether or not the stored
                    // expiry has passed, and IsTokenExpired makes the real decision.
                    if ((double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString())) > System.DateTime.Now.Ticks)
                    {
                        Timber.Log(LogSeverity.DEBUG, "[AppManager.LastLogin_Initization ] AccessToken Available In Pref.");
                    }
                    else
                    {
                        Timber.Log(LogSeverity.DEBUG, "[AppManager.LastLogin_Initization ] AccessToken Expired!");
                    }
                }
                else
                {
                    Timber.Log(LogSeverity.DEBUG, "[AppManager.LastLogin_Initization ] AccessToken Not Available In Pref.");
                }
            }
            catch (System.Exception ex)
            {
                // A throw from the preference check above happens after RESULT was assigned, so in
                // that case the rebuilt account is still returned.
                Timber.Log(LogSeverity.ERROR, "[LastLogin_Initization.GetLastToken] Exception ", ex);
            }
            return RESULT;
        }

        /// <summary>
        /// Decodes the token's claims. First throws when a claim is absent, so a token without amr
        /// still updates r_tid but leaves amr as it was. The method then returns null instead of
        /// the name.
        /// </summary>
        private static string GetTenantID(string token)
        {
            try
            {
                var jwtdecoder = new JwtSecurityToken(token);
                r_tid = jwtdecoder.Claims.First(c => c.Type == "r_tid").Value;
                amr = jwtdecoder.Claims.First(c => c.Type == "amr").Value;
                return jwtdecoder.Claims.First(c => c.Type == "name").Value;
            }
            catch (System.Exception ex)
            {
                Timber.Log(LogSeverity.ERROR, "[AppManager.GetTenantID] Exception ", ex);
            }
            return null;
        }
    }

    /// <summary>
    /// Message
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Code
        /// </summary>
        public string Code
        {
            get;
            set;
        }
        /// <summary>
        /// Desc
        /// </summary>
        public String Desc
        {
            get;
            set;
        }

        /// <summary>
        /// ErrorSource
        /// </summary>
        public String ErrorSource
        {
            get;
            set;
        }

        /// <summary>
        /// CorrectiveAction
        /// </summary>
        public String CorrectiveAction
        {
            get;
            set;
        }
        /// <summary>
        /// Severity
        /// </summary>
        public String Severity
        {
            get;
            set;
        }

        /// <summary>
        /// Copies the five values as given; no field is checked or defaulted.
        /// </summary>
        public Message(string Code, string Desc, string ErrorSource, string CorrectiveAction, string Severity)
        {
            this.Code = Code;
            this.Desc = Desc;
            this.ErrorSource = ErrorSource;
            this.CorrectiveAction = CorrectiveAction;
            this.Severity = Severity;
        }
    }

    /// <summary>
    /// Carries a title and text pair for notification events.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    #region "Face Recognition"
    /// <summary>
    /// These classes are data shapes for a face recognition reply. Their lowercase property names
    /// become the exact JSON keys when the objects are serialized as is.
    /// </summary>
    public class FaceModel
    {
        public string faceId { get; set; }
        public FaceRectangleModel faceRectangle { get; set; }
    }

    /// <summary>
    /// left and top give the rectangle's corner, and width and height give its size.
    /// </summary>
    public class FaceRectangleModel
    {
        public int height { get; set; }
        public int left { get; set; }
        public int top { get; set; }
        public int width { get; set; }
    }

    /// <summary>
    /// Describes one possible match for a face, scored by confidence.
    /// </summary>
    public class CandidateModel
    {
        public string personId { get; set; }
        public double confidence { get; set; }
    }
    /// <summary>
    /// Links a detected face, by faceId, to its list of candidate matches.
    /// </summary>
    public class IdentificationModel
    {
        public string faceId { get; set; }
        public List<CandidateModel> candidates { get; set; }
    }

    #endregion
}
