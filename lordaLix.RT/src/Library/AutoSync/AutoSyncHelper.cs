/*
 * Queues a finished terminal action for background upload to the server. It posts the action's
 * request and its image attachments, then confirms and purges what the server acknowledged. Each
 * request is a sync_status row whose status goes from 0 (inserted) to 1 (upload request stored) to
 * 2 (posted) to 3 (confirmed and purged); an attachment that cannot be sent goes to -1. TrySync is
 * the entry point: it asks the action's confirm task for a guid, records the row, builds the
 * upload request and calls StartSyncThread. That thread runs Sync, which reads one row through
 * FET_TOP, uploads or deletes its attachments, posts it and recurses. Once the per-connection
 * counter reaches three, the thread also calls ConfirmSync. The methods share static state: the
 * action table from sync_meta_queryref, loaded on first use; two busy flags that stop a new sync
 * thread from starting; and the per-connection run counters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Dapper;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using lordaLix.RT.Library.Models;

namespace lordaLix.RT.Library.AutoSync
{
    /// <summary>
    /// Every member used by the sync flow is static, so all callers share one action table, one
    /// pair of busy flags and one set of counters. The constructor is the only instance member.
    /// </summary>
    public class AutoSyncHelper
    {

        /// <summary>
        /// True while Sync is running with connectivity. It is set at the start of a connected pass
        /// and cleared in Sync's finally block, and StartSyncThread starts no thread while it is
        /// set.
        /// </summary>
        private static bool iSSyncing = false;
        /// <summary>
        /// Working copy of a per-connection run counter. Each sync thread loads it from
        /// AutoUploadCount and writes it back at the end. It is a single static value, so
        /// concurrent threads write the same variable.
        /// </summary>
        private static int SyncTimerCount = 0;

        /// <summary>
        /// True for the duration of ConfirmSync and cleared in its finally block. StartSyncThread
        /// also checks it, so a new upload thread is not started through that path while a
        /// confirmation runs.
        /// </summary>
        private static bool iSConfirmingSync = false;

        /// <summary>
        /// Run counts keyed by database connection index as a string, for example "0". The sync
        /// thread compares the count with three to decide when ConfirmSync runs.
        /// </summary>
        private static Dictionary<string, int> AutoUploadCount = new Dictionary<string, int>();

        /// <summary>
        /// Maps a terminal action name to its confirm, upload, purge, geolocation and attachment
        /// task references read from sync_meta_queryref. It stays null until TrySync,
        /// GeoInfo_SysTask or ConfirmSync loads it, and those methods reload it only while it is
        /// null.
        /// </summary>
        private static Dictionary<string, AutoSyncMeta> TerminalActions;

        /// <summary>
        /// Attachment entries that Sync loads for the request it is posting. The insert-mode branch
        /// looks up image bytes here by file_id.
        /// </summary>
        private static AutoAttachment_VM obj_AutoAttachment_VM;
        /// <summary>
        /// Set when the current Sync pass handled at least one attachment row. The parent request
        /// JSON is then rebuilt through the upload task before it is posted.
        /// </summary>
        private static bool isImgRequestJson = false;


        public AutoSyncHelper ()
        {
            // Creating an instance sets the shared static table to an empty dictionary instead of
            // null. The lazy loads in the static methods are guarded by null checks, so they do
            // not run after that.
            TerminalActions = new Dictionary<string, AutoSyncMeta>();
        }

        /// <summary>
        /// Records the device position for a terminal action that has a geolocation task
        /// configured; actions without one do nothing. A TaskName absent from the table raises
        /// KeyNotFoundException, which the outer catch only logs, as it does every other error
        /// here.
        /// </summary>
        public static async Task GeoInfo_SysTask (string TaskName, string comp)
        {
            try
            {
                Metadata TaskMetadata = new Metadata ();

                TaskMetadata.Component = comp;

                // The first use loads the action table with only the component set on the
                // metadata.
                if (TerminalActions == null)
                {
                    TerminalActions = await FetchTerminalActions (TaskMetadata);
                }

                if (!string.IsNullOrEmpty (TerminalActions [TaskName].geolocationtask))
                {
                    LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
                    // Only the GPS provider is checked, and the result only decides whether the
                    // warning below is shown.
                    Boolean IsGPSEnable = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSync.GeoInfo_SysTask] GeoInfo_SysTask IsGPSEnable = " + IsGPSEnable);

                    TaskMetadata.Task = TerminalActions [TaskName].geolocationtask;

                    
                    Dictionary<string, object> Additional_Inputs = new Dictionary<string, object>();

                    // The location call may return -1 for latitude or longitude, which the check
                    // below treats as no usable fix.
                    Location_VM dt = await AppManager.GeoTracker.GetLocationAsync ();

                    Additional_Inputs ["mstd_tracker_lat"] = dt.lat;
                    Additional_Inputs ["mstd_tracker_lng"] = dt.lon;
                    // A fresh random guid identifies this tracker row. TrySync instead reuses the
                    // sync request guid, which ties the position to that request.
                    Additional_Inputs ["mstd_tracker_id"] = Guid.NewGuid ().ToString ();
                    Additional_Inputs ["trigger_task"] = TaskName;

                    // The request JSON here is only the serialized extra inputs: the two
                    // coordinates, the tracker id and the triggering task name.
                    string tmpJson = Newtonsoft.Json.JsonConvert.SerializeObject (Additional_Inputs);

                    // Missing GPS or a -1 coordinate only produces a snackbar and a log entry. The
                    // geolocation task still runs below with whatever coordinates came back.
                    if (!IsGPSEnable || dt.lat == -1 || dt.lon == -1)
                    {
                        AppManager.Timber?.LogStringWithSnackBar(" GPS / Location Is Not Enabled ");
                        AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSync.GeoInfo_SysTask]  GPS / Location Is Not Enabled ");
                    }
                    
                    AppManager.Timber?.Log (LogSeverity.DEBUG, "[AutoSync.GeoInfo_SysTask] Geo ReqJson = " + tmpJson);
                    await LocalDBServiceExecutor.ExecuteOnDBAsync (tmpJson, TaskMetadata, Additional_Inputs, true);
                    AppManager.Timber?.Log (LogSeverity.DEBUG, "[AutoSync.GeoInfo_SysTask] Executed Successfully");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log (LogSeverity.DEBUG, "[AutoSync.GeoInfo_SysTask] Exception " + ex.Message);
            }
        }

        /// <summary>
        /// Turns one finished terminal action into a queued sync request and starts a background
        /// pass. It mutates the caller's TaskMetadata: Task, Task_Type and Service are overwritten
        /// while the upload request is built, so afterwards the object no longer describes the
        /// original action.
        /// </summary>
        public static async Task<bool> TrySync (Metadata TaskMetadata, string RequestJson)
        {
            // Starts true, so an unknown task name or a caught exception still returns true. Only
            // a missing confirm reference or an empty guid from the confirm task returns false.
            bool bresult = true;
            string TaskResponse = string.Empty;
            try
            {
                if (TerminalActions == null)
                {
                    TerminalActions = await FetchTerminalActions (TaskMetadata);
                }

                string TaskName = TaskMetadata.Task;
                // Task names absent from the action table are not synced; that case is only
                // logged.
                if (TerminalActions.ContainsKey (TaskName))
                {
                    /* AutoSync_Flag */
                    if (!string.IsNullOrEmpty (TerminalActions [TaskName].confirmtaskref))
                    {
                        // Copy of the caller's metadata pointed at the confirm task, so
                        // TaskMetadata.Task still holds the action name for the lookups below.
                        var objMeta = new Metadata ();
                        objMeta.Component = TaskMetadata.Component;
                        objMeta.Activity = TaskMetadata.Activity;
                        objMeta.Ilbo = TaskMetadata.Ilbo;
                        objMeta.Task = TerminalActions [TaskName].confirmtaskref;
                        objMeta.Service = TaskMetadata.Service;
                        objMeta.Task_Type = TaskMetadata.Task_Type;
                        // The confirm task decides whether this action is synced. A non-empty
                        // autosync_guid in its response means yes and becomes the key of the
                        // sync_status row.
                        AutoSyncConfirm_VM obj_AutoSyncConfirm_VM = await ShouldExecuteUpload (objMeta, RequestJson);

                        AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.TrySync]0 RequestJson" + RequestJson);
                        AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] AutoSync Guid" + obj_AutoSyncConfirm_VM.autosync_guid + " Status " + obj_AutoSyncConfirm_VM.autosync_status);
                            if (obj_AutoSyncConfirm_VM!=null && !string.IsNullOrEmpty (obj_AutoSyncConfirm_VM.autosync_guid))
                            {

                                lordaLix.RT.Library.Models.SyncStatus_VM Status = new lordaLix.RT.Library.Models.SyncStatus_VM ();

                                // Status "0" marks a row with no upload request yet. request_time
                                // is cleared and then set to the current local time.
                                Status.tdlld_guid = obj_AutoSyncConfirm_VM.autosync_guid;
                                Status.terminal_action = TaskName;
                                Status.request_time = "";
                                Status.query_string = "";
                                Status.status = "0";
                                Status.request_time = DateTime.Now.ToString ();
                                Status.posted_counts = 0;
                                Status.upduser = AppManager.GetAppManager().GetUserContext().User.ToString();

                                // INS_SYNC_STATUS writes the row before any upload work. An
                                // exception later in this method is caught by the outer handler
                                // and leaves the row at status 0.
                                await LocalDBServiceExecutor.ExecuteOnDBAsync (Status, "INS_SYNC_STATUS", TaskMetadata.Component, null);
                                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] AutoSync Request Created with GUID " + obj_AutoSyncConfirm_VM.autosync_guid);


                                /*----------SYNC TRACKER ADDITION-START----------*/
                                if (!string.IsNullOrEmpty (TerminalActions [TaskName].geolocationtask))
                                {
                                    System.Collections.Generic.Dictionary<string, object> Additional_Inputs = new System.Collections.Generic.Dictionary<string, object>();
                                    Metadata geoMeta = new Metadata ();

                                    geoMeta.Component = TaskMetadata.Component;
                                    geoMeta.Activity = TaskMetadata.Activity;
                                    geoMeta.Ilbo = TaskMetadata.Ilbo;
                                    geoMeta.Task = TerminalActions [TaskName].geolocationtask;
                                    geoMeta.Service = TaskMetadata.Service;
                                    geoMeta.Task_Type = TaskMetadata.Task_Type;

                                    try
                                    {
                                        Location_VM dt = await AppManager.GeoTracker.GetLocationAsync ();

                                        Additional_Inputs["mstd_tracker_lat"] = dt.lat;
                                        Additional_Inputs["mstd_tracker_lng"] = dt.lon;
                                        Additional_Inputs["mstd_tracker_id"] = Status.tdlld_guid;
                                        Additional_Inputs["trigger_task"] = TaskName;

                                        AppManager.Timber?.Log (LogSeverity.DEBUG, "[AutoSyncHelper]TrySync-geolocation Task RequestJson = " + RequestJson);
                                        await LocalDBServiceExecutor.ExecuteOnDBAsync (RequestJson, geoMeta, Additional_Inputs, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] Geolocationtask Exception " + ex.Message);
                                    }
                                }
                                /*----------SYNC TRACKER ADDITION-END----------*/

                                var AdditionalInputs = new System.Collections.Generic.Dictionary<string, object>();
                                // The guid goes to both standard tasks below so that they work on
                                // this request's data.
                                AdditionalInputs.Add("autosync_guid", obj_AutoSyncConfirm_VM.autosync_guid);
                                var orginal_taskref = TaskMetadata.Task;
                                // First step: the standard SYS_SYNC_UPLOAD task, whose response
                                // names the component and service the upload targets.
                                TaskMetadata.Task = AppConstants.SYS_SYNC_UPLOAD;
                                TaskMetadata.Task_Type = AppConstants.STANDARD_TASK;
                                AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] AutoSync- Upload Standard Action " + TaskMetadata.Task);
                                string respose = await LocalDBServiceExecutor.ExecuteOnDBAsync(RequestJson, TaskMetadata, AdditionalInputs, true);
                                AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.TrySync]1 RequestJson" + RequestJson);
                                using (ServiceHelper serviceHelper = new ServiceHelper())
                                {
                                    serviceHelper.BeginResponse(respose);
                                    // Each entry of ActionCollection overwrites Status.component,
                                    // Status.service and TaskMetadata.Service, so the last entry
                                    // wins. With no entries both stay unset and the context
                                    // injection below is skipped.
                                    if (serviceHelper.SetTokenPointer("ActionCollection", true))
                                    {
                                        for (int iCount = 0; iCount < serviceHelper.GetTokenArrayCount(); iCount++)
                                        {
                                            Status.component = !string.IsNullOrEmpty(serviceHelper.Get("Component", iCount).ToString()) ? serviceHelper.Get("Component", iCount).ToString() : "";
                                            Status.service = !string.IsNullOrEmpty(serviceHelper.Get("ServiceName", iCount).ToString()) ? serviceHelper.Get("ServiceName", iCount).ToString() : "";
                                            TaskMetadata.Service = Status.service;
                                        }
                                    }
                                    serviceHelper.EndResponse();
                                }

                                AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] AutoSync Service Component " + Status.component + " Service " + Status.service);
                                // Second step: the action's own upload task builds the request
                                // JSON that Sync later posts, using the service taken from the
                                // first step.
                                TaskMetadata.Task = TerminalActions [TaskName].uploadtaskref;
                                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] AutoSync- Upload Task " + TerminalActions [TaskName].uploadtaskref);
                                TaskResponse = await LocalDBServiceExecutor.ExecuteOnDBAsync (RequestJson, TaskMetadata, AdditionalInputs, true);
                                // Status "1" means the upload request is stored and waiting for
                                // Sync.
                                Status.status = "1";
                                Status.request_time = DateTime.Now.ToString ();
                                if (!string.IsNullOrEmpty(TaskMetadata.Component) && !string.IsNullOrEmpty(TaskMetadata.Service))
                                {
                                    // The user's OU, role and language are added as a "context"
                                    // object, for example {..., "context": {"ou": ..., "role":
                                    // ..., "languageid": ...}}. Without a component and service,
                                    // request_json stays unset on the row.
                                    JObject objJson = JObject.Parse(TaskResponse);
                                    var contextVersion = new JObject();
                                    contextVersion["ou"] = AppManager.GetAppManager().GetUserContext().Ouinstance;
                                    contextVersion["role"] = AppManager.GetAppManager().GetUserContext().Role;
                                    contextVersion["languageid"] = AppManager.GetAppManager().GetUserContext().Language;
                                    objJson["context"] = contextVersion;
                                    Status.request_json = objJson.ToString();

                                    AppManager.Timber.Log(LogSeverity.INFO, "[AutoSyncHelper.TrySync] Role:" + AppManager.GetAppManager().GetUserContext().Role +
                                        "[AutoSyncHelper.TrySync] OU:" + AppManager.GetAppManager().GetUserContext().Ouinstance.ToString());
                                }

                                // Moves the parent row to status 1; the attachment rows below are
                                // created after this.
                                await LocalDBServiceExecutor.ExecuteOnDBAsync (Status, "UPD_SYNC_STATUS", TaskMetadata.Component, null);
                                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] AutoSync- Request Status Updated as 1 for GUID" + Status.tdlld_guid);

                                /*Image Attachment/Delete */
                                if (!string.IsNullOrEmpty (TerminalActions [TaskName].attachment_ref))
                                {
                                    Metadata attachmentMeta = new Metadata ();

                                    attachmentMeta.Component = TaskMetadata.Component;
                                    attachmentMeta.Activity = TaskMetadata.Activity;
                                    attachmentMeta.Ilbo = TaskMetadata.Ilbo;
                                    attachmentMeta.Task = TerminalActions [TaskName].attachment_ref;
                                    // The SYNC_DEP_ATT service marks the metadata and the rows
                                    // below as attachment work rather than a normal upload.
                                    attachmentMeta.Service = AppConstants.SYNC_DEP_ATT;
                                    attachmentMeta.Task_Type = TaskMetadata.Task_Type;

                                    try
                                    {
                                        // A local instance, separate from the static field of the
                                        // same name that Sync fills.
                                        var obj_AutoAttachment_VM = new AutoAttachment_VM ();

                                        Dictionary<string, object> Additional_Inputs = new Dictionary<string, object>();

                                        Additional_Inputs ["autosync_guid"] = obj_AutoSyncConfirm_VM.autosync_guid;
                                        Additional_Inputs ["trigger_task"] = TaskName;

                                        // The attachment task is expected to fill
                                        // ObserveColl_AutoAttachment_VM, which the loop below
                                        // reads.
                                        await LocalDBServiceExecutor.ExecuteOnDBAsync (obj_AutoAttachment_VM, attachmentMeta.Task, attachmentMeta.Component, Additional_Inputs);                                       

                                        foreach (AttachmentData attachment in obj_AutoAttachment_VM.ObserveColl_AutoAttachment_VM)
                                        {
                                            try
                                            {
                                                lordaLix.RT.Library.Models.SyncStatus_VM status = new lordaLix.RT.Library.Models.SyncStatus_VM ();

                                                status.tdlld_guid = obj_AutoSyncConfirm_VM.autosync_guid + "_" + attachment.file_id;
                                                status.terminal_action = TaskName;
                                                status.component = TaskMetadata.Component;
                                                status.request_time = "";
                                                status.query_string = "";
                                                status.status = "0";
                                                status.request_time = DateTime.Now.ToString();
                                                status.posted_counts = 0;
                                                status.upduser = AppManager.GetAppManager().GetUserContext().User.ToString();
                                                status.service = AppConstants.SYNC_DEP_ATT;
                                                // The base64 data is cleared before serializing, so
                                                // request_json holds only the attachment's
                                                // description. Sync reloads the bytes by file_id
                                                // through the attachment task when it uploads.
                                                attachment.b64data = string.Empty;

                                                // Each attachment row is inserted at status 0 and
                                                // then updated to 1 with its JSON. A failure for one
                                                // attachment is logged and the others continue.
                                                await LocalDBServiceExecutor.ExecuteOnDBAsync(status, "INS_SYNC_STATUS", attachmentMeta.Component, null);
                                                //UPDATE
                                                status.status = "1";
                                                status.request_json= Newtonsoft.Json.JsonConvert.SerializeObject(attachment);
                                                await LocalDBServiceExecutor.ExecuteOnDBAsync(status, "UPD_SYNC_STATUS", TaskMetadata.Component, null);
                                            }   
                                            catch (Exception ex)
                                            {
                                                AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] Image upload sync_status insertion/update Process Exception "+ex.Message);
                                            }
                                            
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] Autouploadtask Exception " + ex.Message);
                                    }
                                }
                                // The counter for this connection is created on first use so the
                                // sync thread can read it.
                                int Conn_Index = AppDBConnectionFactory.GetConnectionIndex(TaskMetadata.Component);
                                if(!AutoUploadCount.ContainsKey(Conn_Index.ToString()))
                                {
                                    AutoUploadCount.Add(Conn_Index.ToString(), 0);
                                }
                                // Starting the thread is best effort. If a sync or confirmation is
                                // running or there is no network, nothing starts and the row stays
                                // at status 1 for a later pass.
                                StartSyncThread(TaskMetadata.Component, Conn_Index);
                            }
                            else
                            {
                                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] Confirm Task" + TerminalActions [TaskName].confirmtaskref + " is Blank");
                                bresult = false;
                            }

                    }
                    else
                    {
                        AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] Confirm Task" + TaskName + " Is Not Terminal Action");
                        bresult = false;
                    }


                    /* AutoSync_Flag */
                }
                else
                {
                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync] " + TaskName + " Is Not Terminal Action !!");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.TrySync]" + ex.Message);
            }
            return bresult;
        }

        /// <summary>
        /// Starts one background sync pass for a component, but only when neither busy flag is set
        /// and the network check passes. In every other case it returns without doing anything.
        /// </summary>
        public static void StartSyncThread(string component, int Conn_Index)
        {
            try
            {
                if (!iSSyncing && !iSConfirmingSync && AppManager.NetworkHelper.CheckConnectivity())
                {
                    // Repeats TrySync's counter setup for callers that reach this method directly.
                    if(!AutoUploadCount.ContainsKey(Conn_Index.ToString()))
                    {
                        AutoUploadCount.Add(Conn_Index.ToString(),0);
                    }
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.StartSyncThread] Creating BG Thread ");
                    // The thread delegate is an async lambda, so the thread returns at the first
                    // await and the rest runs as continuations. Exceptions after that point reach
                    // only the inner catch, which logs them.
                    var syncthread = new System.Threading.Thread(async()  =>
                    {
                        // For example, a stored count of 2 becomes 3; Sync runs, and because 3 >=
                        // 3 ConfirmSync runs and 0 is stored back. A stored 0 becomes 1 and no
                        // confirmation happens.
                        SyncTimerCount = AutoUploadCount[Conn_Index.ToString()];
                        SyncTimerCount++;
                        try
                        {
                            AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.StartSyncThread] SyncTimerCount " + SyncTimerCount);
                            await Sync(component);
                            // Confirmation also needs an OAuth account and an unexpired token. If
                            // either check fails at 3, the counter keeps growing and confirmation
                            // is attempted on each later run once both hold.
                            if (SyncTimerCount >= 3 && (AppManager.GetAppManager().OAuthAccount != null) && (!AppManager.IsTokenExpired()))
                            {
                                await ConfirmSync(component);
                                SyncTimerCount = 0;
                            }
                            // Not reached when Sync throws, so a failed pass leaves the stored
                            // count unchanged.
                            AutoUploadCount[Conn_Index.ToString()] = SyncTimerCount;
                        }
                        catch (Exception ex)
                        {
                            AppManager.Timber.Log(ex);
                        }
                    });
                    
                    syncthread.Start();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the standard SYS_SYNC_DOWNLOAD task through SyncHelper.FetchStandardMeta with an
        /// empty data object, blank activity, Ilbo and service, and the AUTO_SYNC tag. Errors are
        /// logged and not rethrown.
        /// </summary>
        private static async Task DownloadAction()
        {
            try
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.DownloadAction] Starts.");
                PluginRequest req = PluginRequest.Parse("{\"data\":{}}");
                req.meta.Task = AppConstants.SYS_SYNC_DOWNLOAD;
                req.meta.Task_Type = AppConstants.STANDARD_TASK;
                req.meta.Activity = string.Empty;
                req.meta.Ilbo = string.Empty;
                req.meta.Service = string.Empty;
                await SyncHelper.FetchStandardMeta(req, "AUTO_SYNC");
                AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.DownloadAction] Ends.");
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.DownloadAction] " + ex.Message);
            }
        }

        /// <summary>
        /// Runs one Sync pass directly on the caller's flow, with none of the thread, busy-flag
        /// check or counter that StartSyncThread uses. Exceptions from Sync reach the caller.
        /// </summary>
        public static async Task StartSync(string Component)
        {
            try
            {
                await Sync(Component);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts pending requests for a component, one per call, and recurses after each success.
        /// Each pass reads a row through FET_TOP, uploads or deletes that request's attachments,
        /// rebuilds the request JSON if attachments were involved, posts it with
        /// ServiceHelper.ExecuteService and marks it 2. Without connectivity it does nothing.
        /// </summary>
        private static async Task Sync(string component)
        {
            try
            {
                // Set when an attachment upload or delete throws. The parent request is then not
                // posted in this pass and the recursion stops.
                bool isImgNotUpled = false;
                if (AppManager.NetworkHelper.CheckConnectivity())
                {
                    // Set only inside the connectivity branch; the finally block clears it on
                    // every exit, including on return from the recursive call.
                    iSSyncing = true;

                    lordaLix.RT.Library.Models.SyncStatus_VM Status = new lordaLix.RT.Library.Models.SyncStatus_VM ();
                    // FET_TOP fills Status with one pending request. An empty tdlld_guid means
                    // nothing is queued and the pass ends without posting.
                    await LocalDBServiceExecutor.ExecuteOnDBAsync (Status, "FET_TOP", component, null);
                    isImgRequestJson = false;
                    lordaLix.RT.Library.Models.DEP_ATT_VM fet_top = new lordaLix.RT.Library.Models.DEP_ATT_VM ();

                    try
                    {
                        if (!string.IsNullOrEmpty (Status.tdlld_guid))
                        {
                            var DepImgInputs = new Dictionary<string, object>();
                            DepImgInputs.Add("tdlld_guid", Status.tdlld_guid);
                            DepImgInputs.Add("trigger_task", Status.terminal_action);

                            // FET_DEP_IMG_REQ loads the attachment rows tied to this request's
                            // guid and trigger task into fet_top.Sync_Status.
                            await LocalDBServiceExecutor.ExecuteOnDBAsync (fet_top, "FET_DEP_IMG_REQ", component, DepImgInputs);
                            AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Upload FET_DEP_IMG_REQ Count: " + fet_top.Sync_Status.Count);


                            if (fet_top.Sync_Status.Count > 0)
                            {
                                Metadata attachmentMeta = new Metadata ();

                                attachmentMeta.Component = Status.component;
                                // Reads the shared action table, which Sync never loads itself.
                                attachmentMeta.Task = TerminalActions [Status.terminal_action].attachment_ref;
                                attachmentMeta.Service = AppConstants.SYNC_DEP_ATT;
                                attachmentMeta.Task_Type = AppConstants.STANDARD_TASK;

                                try
                                {
                                    // Refills the static attachment list for this request. The
                                    // insert-mode branch below matches its entries by file_id.
                                    obj_AutoAttachment_VM = new AutoAttachment_VM ();

                                    Dictionary<string, object> Additional_Inputs = new Dictionary<string, object>();

                                    Additional_Inputs ["autosync_guid"] = Status.tdlld_guid;
                                    Additional_Inputs ["trigger_task"] = Status.terminal_action;

                                    await LocalDBServiceExecutor.ExecuteOnDBAsync (obj_AutoAttachment_VM, attachmentMeta.Task, attachmentMeta.Component, Additional_Inputs);
                                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Extracting Images from the Attachment Table");
                                }
                                catch (Exception ex)
                                {
                                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Extracting Images from the Attachment Table Exception" + ex.Message);
                                }
                            }
                            foreach (SyncStatus_VM att_upd in fet_top.Sync_Status)
                            {
                                // Any attachment row, even one that fails or has an unknown mode,
                                // causes the parent JSON to be rebuilt below.
                                isImgRequestJson = true;
                                try
                                {

                                    byte[] imagearray = null;
                                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] After FET_TOP AutoSync Requuest With GUID " + att_upd.tdlld_guid);

                                    if (!string.IsNullOrEmpty (att_upd.tdlld_guid))
                                    {
                                        // An attachment row's request_json holds the
                                        // AttachmentData that TrySync serialized, with b64data
                                        // empty.
                                        AttachmentData attachment_data = JsonConvert.DeserializeObject<AttachmentData>(att_upd.request_json);

                                        // Mode "I" uploads a file and mode "D" deletes one. Rows
                                        // with any other mode get no status change.
                                        if (attachment_data.mode == "I")
                                        {

                                            foreach (AttachmentData attachment in obj_AutoAttachment_VM.ObserveColl_AutoAttachment_VM)
                                            {
                                                if (attachment.file_id == attachment_data.file_id)
                                                {
                                                    // If several entries share the file_id, the last one
                                                    // wins. With no match the array stays null and the
                                                    // row is failed below.
                                                    imagearray = Convert.FromBase64String(attachment.b64data);
                                                }
                                            }
                                            AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Upload File Extn: " + attachment_data.file_extn);
                                            AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Upload Relative Path: " + attachment_data.relpath);

                                            if (!string.IsNullOrEmpty (attachment_data.file_extn))
                                            {
                                                // The extension check ignores case, so ".JPG"
                                                // passes. Any other extension is marked -1.
                                                if (attachment_data.file_extn.ToLower () == ".jpg" || attachment_data.file_extn.ToLower () == ".jpeg")
                                                {
                                                    var UploadResponse = string.Empty;

                                                    if (imagearray != null && imagearray.Length > 0)
                                                    {
                                                        try
                                                        {
                                                            // The name sent is file_name followed by file_extn;
                                                            // for example "photo" and ".jpg" give "photo.jpg".
                                                            UploadResponse = await FileService.UploadFile(attachment_data.file_name + attachment_data.file_extn, attachment_data.file_extn, imagearray, attachment_data.relpath);
                                                            // The outer brackets are removed so that a
                                                            // one-element JSON array can be parsed as a single
                                                            // object, whose FileId and Name are read below.
                                                            UploadResponse = UploadResponse.Trim(new char[] { '[', ']' });
                                                            AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Upload Response: " + UploadResponse);
                                                            var response = JsonConvert.DeserializeObject<Dictionary<string, string>>(JObject.Parse (UploadResponse).ToString ());
                                                            // The server's FileId replaces both file_ref_id and
                                                            // file_name, so the attachment update task below
                                                            // stores the server reference.
                                                            attachment_data.file_ref_id = response ["FileId"];
                                                            attachment_data.file_name = attachment_data.file_ref_id;
                                                            AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Uploded File Name: " + attachment_data.file_name);
                                                            att_upd.request_json = response["Name"] + " Posted to server and returned with ref_id " + response["FileId"];
                                                            att_upd.att_fileId = attachment_data.file_ref_id;
                                                            AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Uploded File Unique Id passed to Update Sync Status : " + att_upd.att_fileId);
                                                            att_upd.posted_counts += 1;
                                                            // Status "2" marks the attachment row as posted. Its
                                                            // request_json is replaced by a short text naming
                                                            // the file and its server id.
                                                            att_upd.status = "2";
                                                            att_upd.post_time = DateTime.Now.ToString ();
                                                            await LocalDBServiceExecutor.ExecuteOnDBAsync (att_upd, "UPD_SYNC_STATUS", component, null);
                                                            AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] After AutoSync Updating Status as 2 for GUID - Insert " + att_upd.tdlld_guid + " Waiting...");
                                                            // After the row update, tdlld_guid is switched to
                                                            // the parent guid. The attachment_upd task then
                                                            // receives the attachment data without its image
                                                            // bytes.
                                                            att_upd.tdlld_guid = attachment_data.autosync_guid;
                                                            attachment_data.b64data = "";
                                                            await LocalDBServiceExecutor.ExecuteOnDBAsync (attachment_data, TerminalActions [att_upd.terminal_action].attachment_upd, component, null);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // An upload exception leaves the row's status field
                                                            // as loaded, bumps posted_counts and stores the
                                                            // error, so a later pass can try again.
                                                            // isImgNotUpled also holds back the parent request.
                                                            AppManager.Timber.Log (LogSeverity.INFO, "[AutoSyncHelper.Sync]Error While File Upl Call  WebException" + ex.Message);
                                                            AppManager.Timber.LogStringWithSnackBar ("Error While File Upl Call");
                                                            att_upd.posted_counts += 1;
                                                            att_upd.UPL_EX = "Error While File Uploading For Sync:: "+ex.Message;
                                                            att_upd.post_time = System.DateTime.Now.ToString();
                                                            await LocalDBServiceExecutor.ExecuteOnDBAsync(att_upd, "UPD_FAILED_SYNC_STATUS", component, null);
                                                            isImgNotUpled = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // No image bytes: the row is marked -1 and the throw
                                                        // ends this row's handling. Unlike an upload
                                                        // exception it does not set isImgNotUpled, so the
                                                        // parent request can still be posted.
                                                        AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync]Error While File Upl Call  WebException");
                                                        att_upd.posted_counts += 1;
                                                        att_upd.status = "-1";
                                                        att_upd.UPL_EX = "Base64 string should'nt be empty,So that Status is updated to -1";
                                                        att_upd.post_time = DateTime.Now.ToString();
                                                        await LocalDBServiceExecutor.ExecuteOnDBAsync(att_upd, "UPD_FAILED_SYNC_STATUS", component, null);


                                                        throw new Exception("Binary String is Empty");
                                                    }
                                                }
                                                else
                                                {
                                                    // Unsupported extension: the row is marked -1,
                                                    // handled like missing bytes, and the parent request
                                                    // is not held back.
                                                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync]Error While File Upl Call  WebException");
                                                    att_upd.posted_counts += 1;
                                                    att_upd.status = "-1";
                                                    att_upd.UPL_EX = "Image Format Is Not Supported,So that Status is updated to -1";
                                                    att_upd.post_time = System.DateTime.Now.ToString();
                                                    await LocalDBServiceExecutor.ExecuteOnDBAsync(att_upd, "UPD_FAILED_SYNC_STATUS", component, null);
                                                    throw new Exception("Image Format Is Not Defined");
                                                }

                                            }
                                            else
                                            {
                                                // An empty extension is treated the same way as an
                                                // unsupported one.
                                                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync]Error While File Upl Call  WebException");
                                                att_upd.posted_counts += 1;
                                                att_upd.status = "-1";
                                                att_upd.UPL_EX = "Image Format Is Not Supported,So that Status is updated to -1";
                                                att_upd.post_time = DateTime.Now.ToString();
                                                await LocalDBServiceExecutor.ExecuteOnDBAsync(att_upd, "UPD_FAILED_SYNC_STATUS", component, null);
                                                throw new Exception("Image Format Is Not Defined");
                                            }
                                        }
                                        else if (attachment_data.mode == "D")
                                        {
                                            try
                                            {
                                                // Deletes the server file by its file id and
                                                // relative path, then follows the same status-2 and
                                                // attachment_upd steps as an upload. A failure only
                                                // sets isImgNotUpled, with no status change, so the
                                                // row stays for a later pass.
                                                await FileService.DeleteFile(attachment_data.file_id, attachment_data.relpath);
                                                att_upd.att_fileId = attachment_data.file_id;
                                                att_upd.posted_counts += 1;
                                                att_upd.status = "2";
                                                att_upd.post_time = DateTime.Now.ToString();
                                                await LocalDBServiceExecutor.ExecuteOnDBAsync(att_upd, "UPD_SYNC_STATUS", component, null);
                                                AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.Sync] After AutoSync Updating Status as 2 for GUID -Delete " + att_upd.tdlld_guid + " Waiting...");
                                                att_upd.tdlld_guid = attachment_data.autosync_guid;
                                                attachment_data.b64data = "";
                                                await LocalDBServiceExecutor.ExecuteOnDBAsync(attachment_data, TerminalActions[att_upd.terminal_action].attachment_upd, component, null);
                                            }
                                            catch(Exception)
                                            {
                                                isImgNotUpled = true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Exception" + ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Exception" + ex.Message);
                    }
                    // The parent request is posted only when FET_TOP found one and no upload or
                    // delete failed in this pass.
                    if (!string.IsNullOrEmpty (Status.tdlld_guid) && !isImgNotUpled)
                    {
                        /*Image Updation Standard Request Service updation to SyncStatus Table FET_TOP*/
                        if (isImgRequestJson) {
                            Metadata uploadMeta = new Metadata();
                        
                            uploadMeta.Service = Status.service;
                            // Runs the action's upload task again with an empty JSON object and
                            // the guid, then injects the user context as TrySync does. It uses
                            // Status.component, while the later row updates use the component
                            // argument.
                            uploadMeta.Task = TerminalActions[Status.terminal_action].uploadtaskref;
                            uploadMeta.Task_Type = AppConstants.STANDARD_TASK;
                            uploadMeta.Component = Status.component;

                            var AdditionalInputs = new System.Collections.Generic.Dictionary<string, object>();
                            AdditionalInputs.Add("autosync_guid", Status.tdlld_guid);

                            Status.request_json = await LocalDBServiceExecutor.ExecuteOnDBAsync("{}", uploadMeta, AdditionalInputs, true);
                            AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] UPD_SYNC_STATUS is updated via Img Attachment " + Status.request_json);

                            JObject objJson = JObject.Parse(Status.request_json);
                            var contextVersion = new JObject();
                            contextVersion["ou"] = AppManager.GetAppManager().GetUserContext().Ouinstance;
                            contextVersion["role"] = AppManager.GetAppManager().GetUserContext().Role;
                            contextVersion["languageid"] = AppManager.GetAppManager().GetUserContext().Language;
                            objJson["context"] = contextVersion;
                            Status.request_json = objJson.ToString();

                            AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.Sync] UPD_SYNC_STATUS Img Attachment RequestJson after injecting contet values" + Status.request_json);
                            await LocalDBServiceExecutor.ExecuteOnDBAsync (Status, "UPD_SYNC_STATUS", Status.component, null);
                            isImgRequestJson = false;
                        } 
                        using(ServiceHelper SVCHelper = new ServiceHelper())
                        {
                            // The service name is stored on the shared user context before the
                            // call and stays set afterwards.
                            AppManager.GetAppManager().GetUserContext().Servicename = Status.service;
                            AppManager.Timber.Log(LogSeverity.DEBUG, "[AutoSyncHelper.Sync] Before Executing Upload Service Component " + Status.component + " Service " + Status.service + " GUID " + Status.tdlld_guid) ;
                            try
                            {
                                await SVCHelper.ExecuteService(new UIContext()
                                {
                                    Component = Status.component
                                }, 0, false, Status.request_json);
                            }
                            catch (Exception ex)
                            {
                                // A failed post leaves the status as it was, increments
                                // posted_counts and stores the error. The return skips the
                                // status-2 update and the recursion, so the request is tried again
                                // in a later pass.
                                Status.posted_counts += 1;
                                Status.UPL_EX = "Error While File Uploading On Sync:: "+ex.Message;
                                Status.post_time = System.DateTime.Now.ToString();
                                await LocalDBServiceExecutor.ExecuteOnDBAsync(Status, "UPD_FAILED_SYNC_STATUS", component, null);
                                return;
                            }
                        }

                        // This runs only after the service call succeeded, so the row is marked 2
                        // here and its posted_counts goes up once more.
                        Status.posted_counts += 1;
                        Status.status = "2";
                        Status.post_time = DateTime.Now.ToString ();
                        await LocalDBServiceExecutor.ExecuteOnDBAsync (Status, "UPD_SYNC_STATUS", component, null);
                        AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.Sync] After AutoSync Updating Status as 2 for GUID " + Status.tdlld_guid+ " Waiting...");
                        // This recursion drains the queue one FET_TOP row per call. It stops when
                        // FET_TOP returns no guid, when there is no connectivity, when the service
                        // call failed, or when an image upload or delete failed, because that row is
                        // left as it is.
                        await Sync (component);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                iSSyncing = false;
            }
        }

        /// <summary>
        /// Reads every row of sync_meta_queryref from the component's connection into a dictionary
        /// keyed by terminal_action; NULL id becomes 0 and NULL text becomes null. A later row with
        /// the same action replaces an earlier one, and a NULL terminal_action makes the indexer
        /// throw ArgumentNullException, which is rethrown. Callers store the result in the shared
        /// table themselves.
        /// </summary>
        public static async Task<Dictionary<string, AutoSyncMeta>> FetchTerminalActions (Metadata TaskMetadata)
        {
            SqliteConnection oDBConnection = AppDBConnectionFactory.GetConnection (TaskMetadata.Component);

            Dictionary<string, AutoSyncMeta> tActions = new Dictionary<string, AutoSyncMeta>();
            try
            {
                using (var command = oDBConnection.CreateCommand ())
                {
                    command.CommandText = "SELECT id, terminal_action, confirmtaskref, uploadtaskref, purgetaskref, geolocationtask, attachment_ref, attachment_upd, upduser, upddate FROM sync_meta_queryref";

                    using (var dataReader = await command.ExecuteReaderAsync ())
                    {
                        do
                        {
                            while (await dataReader.ReadAsync ())
                            {
                                AutoSyncMeta tmpItem = new AutoSyncMeta ();

                                tmpItem.id = dataReader.IsDBNull (0) ? 0 : dataReader.GetInt32 (0);
                                tmpItem.terminal_action = dataReader.IsDBNull (1) ? null : dataReader.GetString (1);
                                tmpItem.confirmtaskref = dataReader.IsDBNull (2) ? null : dataReader.GetString (2);
                                tmpItem.uploadtaskref = dataReader.IsDBNull (3) ? null : dataReader.GetString (3);
                                tmpItem.purgetaskref = dataReader.IsDBNull (4) ? null : dataReader.GetString (4);
                                tmpItem.geolocationtask = dataReader.IsDBNull (5) ? null : dataReader.GetString (5);
                                tmpItem.attachment_ref = dataReader.IsDBNull (6) ? null : dataReader.GetString (6);
                                tmpItem.attachment_upd = dataReader.IsDBNull (7) ? null : dataReader.GetString (7);
                                tmpItem.upduser = dataReader.IsDBNull (8) ? null : dataReader.GetString (8);
                                tmpItem.upddate = dataReader.IsDBNull (9) ? null : dataReader.GetString (9);

                                tActions [tmpItem.terminal_action] = tmpItem;

                            }
                        } while (dataReader.HasRows);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            

            return tActions;
        }

        /// <summary>
        /// Runs the confirm task and reads the guid and status from the "_hseg" object of its
        /// response. A missing "_hseg" makes the cast yield null, and the next call then throws
        /// NullReferenceException, which is rethrown.
        /// </summary>
        private static async Task<AutoSyncConfirm_VM> ShouldExecuteUpload(Metadata ObjMetadata, string RequestJson)
        {
            try
            {                
                // The confirm task gets the caller's request JSON and no extra inputs.
                string RESJSON = await LocalDBServiceExecutor.ExecuteOnDBAsync(RequestJson, ObjMetadata, null, true);

                AutoSyncConfirm_VM objRes = new AutoSyncConfirm_VM();

                JObject oISSyncdata = (JObject)JObject.Parse (RESJSON).GetValue("_hseg");


                var chage_AutoSync_guid = oISSyncdata.GetValue("autosync_guid");


                var chage_AutoSync_status = oISSyncdata.GetValue("autosync_status");

                // A missing or empty guid leaves autosync_guid unset, which TrySync treats as "do
                // not sync".
                if (chage_AutoSync_guid != null  && !string.IsNullOrEmpty(chage_AutoSync_guid.ToString()))
                {
                    objRes.autosync_guid = chage_AutoSync_guid.ToString();
                }

                if (chage_AutoSync_status != null)
                {
                    // Convert.ToInt32 reads the text, so "1" gives 1. A non-numeric value throws
                    // FormatException, which is rethrown into TrySync's catch.
                    objRes.autosync_status = Convert.ToInt32(chage_AutoSync_status.ToString());
                }

                return objRes;
            }
            catch(Exception ex)
            {
                throw ex;
            }
            
        }

        /// <summary>
        /// Asks the server which posted requests it has received and purges those it confirms. It
        /// fills one SyncConfirm_VM with two local queries and sends it through
        /// SyncConfirm_Manager. Each returned entry with status "y" and a known action gets that
        /// action's purge task and status 3. Errors are logged, not rethrown, and the flag that
        /// blocks StartSyncThread is cleared on every exit.
        /// </summary>
        public static async Task ConfirmSync(string component)
        {
            try
            {
                SyncConfirm_VM SyncConfirm = new SyncConfirm_VM ();
                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Starts.");
                iSConfirmingSync = true;
                // The action table is loaded on first use, as in TrySync and GeoInfo_SysTask.
                if (TerminalActions == null)
                {
                    TerminalActions = await FetchTerminalActions (new Metadata { Component = component });
                }
                // Both queries write into the same object, so the second can add to or overwrite
                // what the first set. GUID_in_list, Component and ServiceName are read afterwards.
                await LocalDBServiceExecutor.ExecuteOnDBAsync (SyncConfirm, "STD_CONFIRM_FET", component, null);
                await LocalDBServiceExecutor.ExecuteOnDBAsync (SyncConfirm, "FET_SYNC_CONFIRM", component, null);
                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Request with Status 2 Count " + SyncConfirm.GUID_in_list.Count);
                if (SyncConfirm.GUID_in_list != null && SyncConfirm.GUID_in_list.Count > 0)
                {
                    UIContext objContext = new UIContext ();
                    // The service call targets the component that the fetch queries returned, not
                    // the component argument; the argument is still used for the local purge and
                    // status updates.
                    objContext.Component = SyncConfirm.Component;
                    objContext.Activity = "";
                    objContext.Ilbo = "";
                    AppManager.GetAppManager().GetUserContext().Servicename = SyncConfirm.ServiceName;
                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Service call " + SyncConfirm.ServiceName + " Component " + SyncConfirm.Component);
                    // The service result replaces SyncConfirm, so GUID_out_list comes from the
                    // server's answer.
                    SyncConfirm = await SyncConfirm_Manager.Execute_Sync_Confirmation_Service (objContext, SyncConfirm);
                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Service Output with Status Count " + SyncConfirm.GUID_out_list.Count);
                    if (SyncConfirm != null && SyncConfirm.GUID_out_list != null)
                    {
                        for (int iIndexStatus = 0; iIndexStatus < SyncConfirm.GUID_out_list.Count; iIndexStatus++)
                        {
                            // "Y" and "y" both count. Entries with any other status stay at 2 and
                            // are sent again in a later confirmation.
                            if (SyncConfirm.GUID_out_list[iIndexStatus].Status.ToLower().Equals("y"))
                            {
                                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Service Output with Status " + SyncConfirm.GUID_out_list [iIndexStatus].Status.ToString ());
                                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Service Output with Terminal_action " + SyncConfirm.GUID_out_list [iIndexStatus].terminal_action.ToString ());
                                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Service Output with TerminalActions.ContainsKey " + TerminalActions.ContainsKey (SyncConfirm.GUID_out_list [iIndexStatus].terminal_action).ToString ());
                                
                                string query_text = string.Empty;

                                // Entries whose terminal action is not in the table are skipped,
                                // since there is no purge task to run for them.
                                if (TerminalActions.ContainsKey (SyncConfirm.GUID_out_list [iIndexStatus].terminal_action))
                                {
                                    lordaLix.RT.Library.Models.SyncStatus_VM status = new lordaLix.RT.Library.Models.SyncStatus_VM ();
                                    status.tdlld_guid = SyncConfirm.GUID_out_list [iIndexStatus].tdlld_guid;

                                    // Status 3 is set with posted_counts, post_time, query_string
                                    // and request_json as null on the object passed to
                                    // UPD_SYNC_STATUS.
                                    status.status = "3";
                                    status.posted_counts = null;
                                    status.post_time = null;
                                    status.query_string = null;
                                    status.request_json = null;

                                    System.Collections.Generic.Dictionary<string, object> PurgeInputs = new System.Collections.Generic.Dictionary<string, object>();
                                    PurgeInputs.Add ("autosync_guid", status.tdlld_guid);

                                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Purge Task " + TerminalActions [SyncConfirm.GUID_out_list [iIndexStatus].terminal_action].purgetaskref + " For GUID " + status.tdlld_guid);
                                    // The purge task runs before the status update and receives
                                    // the guid as autosync_guid.
                                    await LocalDBServiceExecutor.ExecuteOnDBAsync (status, TerminalActions [SyncConfirm.GUID_out_list [iIndexStatus].terminal_action].purgetaskref, component, PurgeInputs);
                                    await LocalDBServiceExecutor.ExecuteOnDBAsync (status, "UPD_SYNC_STATUS", component, null);
                                    AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] AutoSync Request Status Updated as 3 For GUID " + status.tdlld_guid);
                                }
                            }
                        }
                    }
                }
                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync] Ends.");
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log (LogSeverity.DEBUG, "[AutoSyncHelper.ConfirmSync]: " + ex.Message);
            }
            finally
            {
                iSConfirmingSync = false;
            }
        }
    }
}
