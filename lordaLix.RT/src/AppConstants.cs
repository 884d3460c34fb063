namespace lordaLix.RT
{
    /// <summary>
    /// Names shared by the app, the page scripts, the server and the local databases.
    ///
    /// Task names: every SYS_*/MSYS_* value below, and the literal task names the UI passes to
    /// LocalDBHelper, are the task_name keys of task_query_meta rows. The value of each task
    /// constant is its own name, so a row is found under the name the code shows.
    ///
    /// System database (LocalDBHelper, AppManager.SystemDBConnection) task names used by the code:
    ///   FET_DEF_SERVER, FET_SERVER_INFO, FET_SERVER_LIST, INS_NEW_SERVER, INS_NEW_SERVER_DEF,
    ///   UPD_DEF_SERVER, UPD_SERVER_INFO, DEL_SERVER, INS_NEW_OFFLINE_PATH      (ServerInformation_VM / ServerList_VM)
    ///   FET_ONLINE_LOGIN, FET_OFFLINE_LOGIN, INS_OFFLINE_LOGIN, DEL_ONLINE_BPC  (LoginHistory)
    ///   GET_FAV_ACT, GET_FAV_ASC, INS_FAV_ACT, DEL_FAV_ACT                     (Fav_Act_VM / Fav_Act_Details)
    ///   FET_GEOTRACK_TASK, SYS_GEOTRACK_INS, SYS_GEOTRACK_DEL                 (GeoTask_Info_VM / GeoTask_Info)
    ///   INS_FIRE_TOKEN                                                         (FCMToken_VM)
    ///   GET_UI, GET_TASK, GET_REQ_DATA, GET_RES_DATA                           (TaskDetailsList / Task_Details)
    /// Component (app) database task names: the SYS_SYNC_*/MSYS_* and SYS_APP_INIT values, SYS_SMS_FETCH,
    ///   SYS_TASK_LOGIN/SYS_TASK_LOGOUT (terminal actions in sync_meta_queryref), APPDB_CMP_FETCH,
    ///   INS_SYNC_STATUS, UPD_SYNC_STATUS, UPD_FAILED_SYNC_STATUS, FET_TOP, FET_DEP_IMG_REQ,
    ///   STD_CONFIRM_FET, FET_SYNC_CONFIRM.
    /// </summary>
    public static class AppConstants
    {
        #region Configured app names (menu request "ConfiguredAppName")
        public const string DEP_APP_ID = "lordaLix";
        public const string DEP_APP_ID_OFFLINE = "lordaLix_Offline";
        #endregion

        #region OAuth account property keys (implicit-flow redirect values) and the anonymous amr
        public const string OAUTH_ACCESS_TOKEN_KEY = "access_token";
        public const string OAUTH_TOKEN_TYPE_KEY = "token_type";
        /// <summary>
        /// The token lifetime in seconds, as the redirect's expires_in carries it.
        /// </summary>
        public const string OAUTH_EXPIRY_TIME_MS_KEY = "expires_in";
        public const string OAUTH_TOKEN_ANONYMOUS_USER = "anonymous";
        #endregion

        #region Task types and services
        /// <summary>
        /// Metadata.Task_Type of a standard (sync) task: LocalDBServiceExecutor writes only its
        /// select results into the reply.
        /// </summary>
        public const string STANDARD_TASK = "STANDARD";
        /// <summary>
        /// The service under which dependent attachments are synchronised.
        /// </summary>
        public const string SYNC_DEP_ATT = "SYNC_DEP_ATT";
        #endregion

        #region Terminal actions and system tasks
        public const string SYS_TASK_LOGIN = "SYS_TASK_LOGIN";
        public const string SYS_TASK_LOGOUT = "SYS_TASK_LOGOUT";
        public const string SYS_GEOTRACK_INS = "SYS_GEOTRACK_INS";
        public const string SYS_GEOTRACK_DEL = "SYS_GEOTRACK_DEL";
        public const string SYS_SMS_FETCH = "SYS_SMS_FETCH";
        #endregion

        #region Standard sync tasks (meta.Task of a sync request), online and offline ("M") forms
        public const string SYS_APP_INIT = "SYS_APP_INIT";
        public const string MSYS_APP_INIT = "MSYS_APP_INIT";
        public const string SYS_SYNC_DOWNLOAD = "SYS_SYNC_DOWNLOAD";
        public const string MSYS_SYNC_DOWNLOAD = "MSYS_SYNC_DOWNLOAD";
        public const string SYS_SYNC_PUR_DOWNLOAD = "SYS_SYNC_PUR_DOWNLOAD";
        public const string MSYS_SYNC_PUR_DOWNLOAD = "MSYS_SYNC_PUR_DOWNLOAD";
        public const string SYS_SYNC_UPLOAD = "SYS_SYNC_UPLOAD";
        public const string MSYS_SYNC_UPLOAD = "MSYS_SYNC_UPLOAD";
        public const string SYS_SYNC_UPLOAD_PURGE = "SYS_SYNC_UPLOAD_PURGE";
        public const string MSYS_SYNC_UPLOAD_PURGE = "MSYS_SYNC_UPLOAD_PURGE";
        public const string SYS_SYNC_PURGE = "SYS_SYNC_PURGE";
        public const string MSYS_SYNC_PURGE = "MSYS_SYNC_PURGE";
        public const string SYS_SYNC_ALL = "SYS_SYNC_ALL";
        public const string MSYS_SYNC_ALL = "MSYS_SYNC_ALL";
        #endregion

        #region Other
        /// <summary>
        /// Request code of the device-credential (pass code) screen; MainActivity.OnActivityResult answers code 5.
        /// </summary>
        public const int SYS_INTENT_PASCODE_REQ_CODE = 5;
        /// <summary>
        /// The message a failed print reports.
        /// </summary>
        public const string PDF_EXCEPTION_HANDLING = "Unable to print the document.";
        /// <summary>
        /// Server folder for crash-log uploads; discovery's "CrashLogServerPath" replaces it.
        /// </summary>
        public static string CrashLog_FilePath = "Unify_CrashLogs";
        #endregion
    }
}
