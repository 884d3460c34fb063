/*
 * Runs the app's start-up and login flow. The constructor opens the system database connection,
 * initialises AppManager and shows the server list. LaunchOAuthActivity reads the selected
 * server's discovery JSON into AppManager and the shared server record. It then resumes a stored
 * OAuth session (behind the device passcode when Secure is on), refreshes it, or starts the OAuth
 * activity; with no network it logs in from the local login history through
 * OfflineLoginSuccessAsync. LoginSuccessAsync and OfflineLoginSuccessAsync build the menu and web
 * page pair, load the first page, and on the online path also handle pending FCM notifications,
 * location permission and geotracking. State passes through static fields here and on AppManager,
 * so both login methods rely on LaunchOAuthActivity having filled SelectedServer first.
 */
using Geofence.Plugin;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.AutoSync;
using lordaLix.RT.Library.Geofence;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Library.Utils;
using lordaLix.RT.Native.Utils;
using lordaLix.UI.Resx;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json.Linq;
using Permissions = Xamarin.Essentials.Permissions;
using RT = lordaLix.RT;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Essentials = Xamarin.Essentials;

using Xamarin.Forms;
using lordaLix.UI.Utils;

namespace lordaLix.UI
{
    public partial class App : Application
    {
        /// <summary>
        /// Assigned by both login paths to the container that holds the menu and the web page.
        /// MainMasterDetailPage_IsPresentedChanged reads it, so that handler is attached only after
        /// this field has been assigned, as both login methods do.
        /// </summary>
        public static MasterDetailPage MainMasterDetailPage;
        /// <summary>
        /// Menu page paired with MainMasterDetailPage. It is replaced on every login, awaited for
        /// GetBPC, and told to reload or unload its list when the menu opens and closes.
        /// </summary>
        private static HamburgerPage MasterPage = null;

        /// <summary>
        /// Created anew in LaunchOAuthActivity just before the passcode prompt is shown. The login
        /// then waits on its Task: completing it with true continues the login, and completing it
        /// with false forces a fresh OAuth sign-in.
        /// </summary>
        public static TaskCompletionSource<bool> _tcs_passcode;

        /// <summary>
        /// Query string appended to web page URLs built in this class. It starts as "?" and
        /// LoginSuccessAsync rebuilds it as "?debug=&lt;option&gt;", adding "&amp;r_tid=&lt;id&gt;"
        /// when a tid is known, for example "?debug=&lt;option&gt;&amp;r_tid=42".
        /// OfflineLoginSuccessAsync reuses whatever value it holds at that moment.
        /// </summary>
        public static string SenchaQuery_Params = "?";

        /// <summary>
        /// Gate for LoginSuccessAsync, which builds the UI only while this equals the success text
        /// it starts with. The face scan handler overwrites it with the scan result. FaceLogin
        /// opens the camera only when it holds "Start".
        /// </summary>
        public static string status = "Face succesfully detected!";

        /// <summary>
        /// Only loads the XAML. The other constructor chains to this one so that resources exist
        /// before any page is created.
        /// </summary>
        public App()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start-up order: the system SQLite connection is opened first, the connectivity flag is
        /// stored next, and then AppManager is created with a context holding an empty user,
        /// language 1 and an empty transaction id. Any exception is only logged, so the steps after
        /// the failing one, including showing the server list, are skipped.
        /// </summary>
        public App(string AppConfigName)
            : this()
        {
            try
            {
                PageBase.ResAssembly = "lordaLix.UI";
                Context ObjContext = new Context();
                ObjContext.User = "";
                ObjContext.Language = 1;
                ObjContext.Transactionid = Guid.Empty;
                DependencyService.Get<ISqliteConnection>().GetSystemConnection();
                AppManager.Timber.Log(LogSeverity.Info, "[App.Constr]System Connection Created");

                // The connectivity result is written to AppManager before AppManager is
                // initialised, and is logged for diagnosis.
                AppManager.IsNetworkConected = DependencyService.Get<INetworkConnection>().CheckConnectivity();
                AppManager.Timber.Log(LogSeverity.Info, "[App.Constr]Network Connected " + AppManager.IsNetworkConected.ToString());

                AppManager.GetAppManager(ObjContext);
                AppManager.Timber.Log(LogSeverity.Info, "[App.Constr]App Manager Initialized\n[App.Constr] Ends");
              
                MainPage = new ServerListPage(true);
            }
            catch (Exception Ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[App.App(string AppConfigName)] Exception " , Ex);
            }
        }

        /// <summary>
        /// Only forwards to the base class; an exception from it is logged instead of stopping
        /// start-up.
        /// </summary>
        protected override async void OnStart()
        {
            try
            {
                base.OnStart();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(ex);
            }
        }

        /// <summary>
        /// Face scan callback. It stores the scan result in status and starts LoginSuccessAsync,
        /// which proceeds only when that result equals the success text. The returned task is not
        /// awaited here; LoginSuccessAsync catches and logs its own exceptions.
        /// </summary>
        private static void LiveCameraPage_FaceScanResult(EventArgs e, String data)
        {
            status = data;
            LoginSuccessAsync();
        }

        /// <summary>
        /// Online post-login sequence. It marks the login as online, rebuilds SenchaQuery_Params,
        /// builds the menu and web page, and waits for GetBPC. It then handles any pending FCM
        /// notification, loads the first web page unless a notification already routed one, and in
        /// offline-component mode requests location permission and starts geotracking. Failures
        /// after the status check end in the inner catch, and AppManager.Shortcut is cleared in
        /// every case, so a shortcut serves a single login only.
        /// </summary>
        public static async Task LoginSuccessAsync()
        {
            try
            {
                AppManager.IsOnlineLogin = true;
                // Rebuilt on every online login, so an r_tid from an earlier call is dropped when
                // r_tid is now empty.
                SenchaQuery_Params = "?debug=" + lordaLix.RT.AppManager.GetAppManager().GetDebugOption().ToString();
                if (!string.IsNullOrEmpty(AppManager.r_tid))
                {
                    SenchaQuery_Params = SenchaQuery_Params + "&r_tid=" + AppManager.r_tid;
                }  
                // Calls from LaunchOAuthActivity pass this test because status starts with the
                // success text. After a face scan it passes only if the scan reported exactly that
                // text.
                if (status== "Face succesfully detected!")
                {
                    try
                    {
                        status = "Face succesfully detected!";
                        VWWebPage DetailPage = new VWWebPage();
                        MasterPage = new HamburgerPage();

                        // The menu opens as a popover and starts closed; the handler below loads
                        // the menu list only while it is open.
                        MainMasterDetailPage = new MasterDetailPage
                        {
                            Detail = DetailPage,
                            Master = MasterPage
                        };
                        MainMasterDetailPage.IsPresented = false;
                        MainMasterDetailPage.MasterBehavior = MasterBehavior.Popover;
                        // The static handler is attached to each newly built container, so open
                        // and close events act on the current MasterPage.
                        MainMasterDetailPage.IsPresentedChanged += MainMasterDetailPage_IsPresentedChanged;
                        Context ObjCtx = new Context();
                        // Anonymous users (amr equal to the anonymous token constant) get the web
                        // page on its own, with no menu, and it is loaded at once. Everyone else
                        // gets the menu container. The rest of the method still runs for both,
                        // including GetBPC on the menu page the anonymous user never sees.
                        if (AppManager.amr != null && AppManager.amr.Equals(AppConstants.OAUTH_TOKEN_ANONYMOUS_USER))
                        {
                            
                            Current.MainPage = DetailPage;
                            DetailPage.LoadSenchaPage();
                        }
                        else
                        {
                            Current.MainPage = MainMasterDetailPage;
                           
                        }
                       

                        AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] GetBPC Call Starts");
                        try
                        {
                            // GetBPC failures are caught here so the page load below still
                            // happens. IsMasterPageLoaded is set to true even when this call
                            // throws; LogoutAsync resets it.
                            await MasterPage.GetBPC(true, true);
                        }
                        catch (Exception ex)
                        {
                            AppManager.Timber.Log(LogSeverity.Error, "[App.LoginSuccessAsync] Exception in GetBPC Call ", ex);
                        }
                        AppManager.IsMasterPageLoaded =true;

                        // Becomes true only when a pending notification was routed to an activity.
                        // It suppresses the default page choice below so that page is not
                        // replaced.
                        bool FCMLaunch = false;
                        #region FCM Routing Logic    
                       // Notification handling runs only when the discovery file turned FCM on.
                       // The token is requested first. A pending notification is acted on only if
                       // it was addressed to the logged-in user, compared without regard to case.
                       if(AppManager.FCMInitialization)
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] FCM launched UI Failed ");
                            await DependencyService.Get<IFCMToken>().Get_FCM_Token();
                            try
                            {
                                if (AppManager.GetAppManager() != null && AppManager.GetAppManager().GetUserContext() != null)
                                {
                                    if (!string.IsNullOrEmpty(AppManager.FCM_User) && !string.IsNullOrEmpty(AppManager.GetAppManager().GetUserContext().User) &&
                                    AppManager.FCM_User.Equals(AppManager.GetAppManager().GetUserContext().User, StringComparison.OrdinalIgnoreCase))
                                    {
                                        AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] App FCM Act " + AppManager.FCM_User);
                                        // The log reads the cmp, act and ui keys. Routing happens
                                        // only when the current main page is the menu container,
                                        // so an anonymous login, which shows the web page alone,
                                        // never sets FCMLaunch.
                                        if (AppManager.FCM_Notify.data != null && AppManager.FCM_Notify.data.Count > 0)
                                        {
                                            AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync]App FCM TP cmp= " + AppManager.FCM_Notify?.data["cmp"] + " act= " + AppManager.FCM_Notify?.data["act"] + " ui=" + AppManager.FCM_Notify?.data["ui"]);
                                            var obj = Application.Current.MainPage;
                                            if (obj is MasterDetailPage)
                                            {
                                                // CheckActivityIsOffline is awaited before FCMLaunch
                                                // is set. If it throws, the exception goes to the
                                                // FCM catch, FCMLaunch stays false and the default
                                                // page loads instead.
                                                await ((HamburgerPage)((MasterDetailPage)obj).Master).CheckActivityIsOffline();
                                                FCMLaunch = true;
                                            }
                                        }

                                        // A pending action-service notification is executed here.
                                        // It does not set FCMLaunch, so the default page still
                                        // loads afterwards.
                                        if (AppManager.FCM_ACTION_SVC?.NotificationDict != null)
                                        {
                                            if (AppManager.FCM_ACTION_SVC?.NotificationDict.Count > 0)
                                            {
                                                AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync]App FCM TS cmp= " + AppManager.FCM_ACTION_SVC?.NotificationDict["cmp"] + " svc=" + AppManager.FCM_ACTION_SVC.NotificationDict["svc"]);
                                                await Notification_Manager.Execute(AppManager.FCM_ACTION_SVC);
                                                AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] Invoking FCM Action Service Ends");
                                            }
                                        }
                                    }
                                    // Both pending items are cleared whether or not the user
                                    // matched, so a notification meant for another user is dropped
                                    // rather than kept for a later login.
                                    AppManager.FCM_Notify.clear();
                                    AppManager.FCM_ACTION_SVC = null;
                                }
                            }
                            catch (Exception EX)
                            {
                                AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] FCM launched UI/Service Failed " + EX);
                            }
                        }

                        // Page choice, first match wins: a shortcut; then the default BPC; then
                        // the offline start component, when the server lists offline components
                        // and has a local app database path; otherwise the online start page.
                        if (!FCMLaunch)
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] AppManager.Shortcut = " + AppManager.Shortcut);
                            if (!string.IsNullOrEmpty(AppManager.Shortcut))
                            {
                                // The shortcut holds '~'-separated parts, and at least four are
                                // required. The first three form the page path and the fourth
                                // selects online ("false", any case) or offline. Example:
                                // "hr~leave~main~false" with sencha_url S loads
                                // "S?debug=<option>#page/hr/leave/main". Fewer than four parts
                                // throws, which ends in the inner catch with no page loaded.
                                var shortcutarr = AppManager.Shortcut.Split('~');
                                if (shortcutarr[3].Equals("false", StringComparison.OrdinalIgnoreCase))
                                {
                                    DetailPage.LoadSenchaPage(AppManager.SelectedServer.sencha_url + SenchaQuery_Params + "#page/" + shortcutarr[0] + "/" + shortcutarr[1] + "/" + shortcutarr[2]);
                                }
                                else
                                {
                                    // The offline URL comes from the AI_List entry for the
                                    // lower-cased first part, so that component must already be
                                    // registered. Otherwise the lookup throws and no page is
                                    // loaded.
                                    DetailPage.LoadOfflineSenchaPage(AppManager.SelectedServer.AI_List[shortcutarr[0].ToLower()].sencha_url + SenchaQuery_Params + "#page/" + shortcutarr[0] + "/" + shortcutarr[1] + "/" + shortcutarr[2]);
                                }
                            }

                            else if (AppManager.Default_BpcDetails != null)
                            {
                                // An offline default BPC looks up its web URL in AI_List by
                                // lower-cased component, so that component must have been
                                // registered from InitComponent. A missing key throws into the
                                // inner catch.
                                if (AppManager.Default_BpcDetails.IsOffline)
                                {
                                    DetailPage.LoadOfflineSenchaPage(AppManager.SelectedServer.AI_List[AppManager.Default_BpcDetails.Component.ToLower()].sencha_url + SenchaQuery_Params + "#page/" + AppManager.Default_BpcDetails.Component + "/" + AppManager.Default_BpcDetails.ActivityCode + "/" + AppManager.Default_BpcDetails.Ilbo);
                                }
                                else
                                    DetailPage.LoadSenchaPage(AppManager.SelectedServer.sencha_url + SenchaQuery_Params + "#page/" + AppManager.Default_BpcDetails.Component + "/" + AppManager.Default_BpcDetails.ActivityCode + "/" + AppManager.Default_BpcDetails.Ilbo);
                            }
                            else if (AppManager.SelectedServer.AI_List.Count > 0 && !string.IsNullOrEmpty(AppManager.SelectedServer.app_db_path))
                            {
                                // IsOffline is set here and read by the geolocation block below.
                                // The location steps therefore run only in this branch, or when
                                // IsOffline was already true.
                                AppManager.IsOffline = true;
                                AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] Launching Offline Sencha Page");
                                // Example: component "Inv" uses AI_List["inv"].sencha_url followed
                                // by "?debug=<option>", with no #page path appended.
                                DetailPage.LoadOfflineSenchaPage(AppManager.SelectedServer.AI_List[AppManager.SelectedServer.component.ToLower()].sencha_url + SenchaQuery_Params);
                            }
                            else
                            {
                                AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] Launching Online page Sencha URL:" + AppManager.SelectedServer.sencha_url + SenchaQuery_Params);
                                // Uses the parameterless LoadSenchaPage; the URL it opens is not
                                // built in this class.
                                DetailPage.LoadSenchaPage();
                            }
                        }
                        #endregion

                        #region GeoLocation Starts 
                        AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] GeoLocation starts");

                        // Geolocation setup runs only in offline mode. The terminal actions
                        // fetched for the selected component decide whether the login system task
                        // carries a geolocation task.
                        if (AppManager.IsOffline)
                        {
                            Dictionary<string, AutoSyncMeta> Task_in_BGSchedulerDict = new Dictionary<string, AutoSyncMeta>();
                            RT.Library.Metadata TaskMetadata = new RT.Library.Metadata();
                            TaskMetadata.Component = AppManager.SelectedServer.component;

                            if (Task_in_BGSchedulerDict.Count == 0)
                            {
                                Task_in_BGSchedulerDict = await AutoSyncHelper.FetchTerminalActions(TaskMetadata);
                            }

                            // The login system task must be among the terminal actions and carry a
                            // non-empty geolocationtask value before any permission or GPS step
                            // runs.
                            if (Task_in_BGSchedulerDict.ContainsKey(AppConstants.SYS_TASK_LOGIN) && !string.IsNullOrEmpty(Task_in_BGSchedulerDict[AppConstants.SYS_TASK_LOGIN].geolocationtask))
                            {
                                AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] GeoLocation permission ");
                                // Permission sequence: one request, then a status check. If
                                // permission is still not granted and the platform says a
                                // rationale should be shown, a second request is made, and a
                                // refusal throws. That exception reaches the inner catch, which
                                // skips the geotrack entry and the tracking start below. If no
                                // rationale is due, the code carries on without the permission.
                                await Essentials.Permissions.RequestAsync<Essentials.Permissions.LocationAlways>();

                                var locationAlwaysStatus = await Essentials.Permissions.CheckStatusAsync<Essentials.Permissions.LocationAlways>();
                                if (locationAlwaysStatus != Essentials.PermissionStatus.Granted)
                                {
                                    if (Essentials.Permissions.ShouldShowRationale<Essentials.Permissions.LocationAlways>())
                                    {
                                        var locationAlwaysStatus2 = await Essentials.Permissions.RequestAsync<Essentials.Permissions.LocationAlways>();
                                        if (locationAlwaysStatus2 != Essentials.PermissionStatus.Granted)
                                        {
                                            throw new Exception("Unable To Start GeoTracking, Permission Not Granted");
                                        }
                                    }
                                }

                                // The GPS provider state is read directly from the Android
                                // location service.
                                var locationManager = (Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
                                bool IsGPSEnable = locationManager.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider);

                                AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] GeoInfo_SysTask IsGPSEnable = " + IsGPSEnable.ToString());

                                // With GPS off, the work runs on a worker thread: location is
                                // enabled and the device is checked for mock locations. A mock
                                // location shows an alert on the main thread and then ends the app
                                // process. Other errors here are only logged, so the steps below
                                // still run.
                                if (!IsGPSEnable)
                                {
                                    try
                                    {
                                        await Task.Run(async () =>
                                        {
                                            await DependencyService.Get<IGetLocation>().EnableLocation();

                                            AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] GeoInfo_SysTask Login starts");
                                            if (await DependencyService.Get<IGeoTracker>().IsMock())
                                            {
                                                await Device.InvokeOnMainThreadAsync(() => Current.MainPage.DisplayAlert("ALERT", "Location Spoofed Detected, Unify Will Discard !!", "OK"));
                                                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                                            }
                                            // The geolocation system task runs for the login
                                            // action of the selected component, after location has
                                            // been enabled.
                                            await AutoSyncHelper.GeoInfo_SysTask(AppConstants.SYS_TASK_LOGIN, TaskMetadata.Component);

                                            AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] GeoInfo_SysTask Login Ends");
                                        });
                                    }
                                    catch (Exception Ex)
                                    {
                                        AppManager.Timber?.Log(LogSeverity.Error, "[App.LoginSuccessAsync] GeoInfo_SysTask Exception" + Ex.Message);
                                    }
                                }
                                else
                                {
                                    // With GPS already on, the same work runs without the mock
                                    // check and without its own try. A failure here therefore
                                    // reaches the inner catch and skips the geotracking steps that
                                    // follow.
                                    await Task.Run(async () =>
                                    {
                                        await DependencyService.Get<IGetLocation>().EnableLocation();

                                        AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] GeoInfo_SysTask Login starts");
                                        await AutoSyncHelper.GeoInfo_SysTask(AppConstants.SYS_TASK_LOGIN, TaskMetadata.Component);

                                        AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] GeoInfo_SysTask Login Ends");
                                    });
                                }

                            }
                        }



                        GeoTask_Info_VM Obj_GeoTask_Info_VM = new GeoTask_Info_VM();

                        try
                        {
                            // For non-automatic logins, sys_login_gtinp runs on the local database
                            // with "{}" as input and an empty parameter dictionary. A result of
                            // exactly "{}" means nothing is recorded.
                            if (!AppManager.AutoLogin)
                            {
                                var jsn = "{}";
                                Dictionary<string, object> DictParams = new Dictionary<string, object>();
                                var op = await LocalDBServiceExecutor.ExecuteOnDBAsync(jsn, new RT.Library.Metadata
                                {
                                    Task = "sys_login_gtinp",
                                    Component = AppManager.SelectedServer.component,
                                    Task_Type = AppConstants.STANDARD_TASK,
                                    Service = ""                                    
                                }, DictParams);
                                if (!op.Equals("{}"))
                                {
                                    var MstdTrackerID = string.Empty;
                                    var sqlMeta = string.Empty;
                                    var sqlData = string.Empty;
                                    // The result must contain hdr, and meta with a Task value, or
                                    // an exception is thrown. That exception is only logged by the
                                    // catch below, so the geotrack lookup after it still runs.
                                    var obj = JObject.Parse(op);

                                    #region Header

                                    var hdr = (JObject)obj.GetValue("hdr");
                                    if (hdr != null)
                                    {
                                        MstdTrackerID = (string)hdr["mstd_tracker_id"];
                                    }
                                    else { throw new Exception("mstd_tracker_id is not returned from sys_login_gtinp"); }

                                    #endregion Header

                                    #region Meta

                                    var Meta = (JObject)obj.GetValue("meta");
                                    if (Meta != null)
                                    {
                                        if (Meta["Task"] != null)
                                        {
                                            // The Task name is suffixed so the stored meta names
                                            // the update task. For example, "trk_login" becomes
                                            // "trk_login_gtupd".
                                            Meta["Task"] = Meta["Task"].ToString() + "_gtupd";
                                            sqlMeta = Meta.ToString();
                                        }
                                        else { throw new Exception("meta[Task] is not returned from sys_login_gtinp "); }
                                    }
                                    else { throw new Exception("meta is not returned from sys_login_gtinp "); }

                                    #endregion Meta

                                    #region Data

                                    var data = (JArray)obj.GetValue("data", StringComparison.OrdinalIgnoreCase);
                                    if (data != null)
                                    {
                                        // Each object overwrites sqlData, so only the last element
                                        // of data is stored. An empty or missing data array leaves
                                        // sqlData empty.
                                        foreach (JObject dt in data)
                                        {
                                            sqlData = dt.ToString();
                                        }
                                    }

                                    #endregion Data
                                    // The header id, meta and data become one GeoTask_Info row,
                                    // tagged with the selected server id and written with
                                    // SYS_GEOTRACK_INS.
                                    var Task = await LocalDBHelper.ExecuteOnDBAsync(new GeoTask_Info(MstdTrackerID, sqlMeta, sqlData)
                                    {
                                        server_id = AppManager.SelectedServer.id,
                                    }, AppConstants.SYS_GEOTRACK_INS);

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AppManager.Timber.Log(LogSeverity.Error, "[App.LoginSuccessAsync]  Exception in Creating Geotrack Entry While Login" + ex.Message);
                        }


                        // This runs for every login that reaches this point, automatic ones
                        // included. Tracking is started for each stored task whose component has a
                        // local app database connection; tasks without a connection are skipped.
                        await LocalDBHelper.ExecuteOnDBAsync(Obj_GeoTask_Info_VM, "FET_GEOTRACK_TASK");

                        foreach (var t in Obj_GeoTask_Info_VM.GeoTask_Info_list)
                        {
                            // Each tracking start is awaited before the next task is checked.
                            if (AppDBConnectionFactory.GetConnection(t.Tracker_Meta.Component) != null)
                            {
                                await UI.Utils.LocationTracker.StartLocationTracking(t);
                            };
                        }
                        #endregion GeoLocation Ends
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber.Log(LogSeverity.Error, "[App.LoginSuccessAsync] Exception ", ex);
                    }
                    finally
                    {
                        // Cleared in finally so the shortcut is consumed even when the page load
                        // or geotracking failed.
                        AppManager.Shortcut = string.Empty;
                    }
                }
                AppManager.Timber.Log(LogSeverity.Info, "[App.LoginSuccessAsync] Ends");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[App.LoginSuccessAsync] Exception ", ex);
            }
        }

        /// <summary>
        /// Offline login. It marks the login as not online, and only when an access token is stored
        /// does it continue: rebuild the OAuth account if it has not expired, show the menu and web
        /// page, await GetBPC, and load the start component's offline page. Without a stored token,
        /// nothing visible happens. Exceptions, such as a missing AI_List entry, are only logged.
        /// </summary>
        public static async Task OfflineLoginSuccessAsync()
        {
            AppManager.IsOnlineLogin = false;
            try
            {
                AppManager.Timber.Log(LogSeverity.Info, "[App.OfflineLoginSuccessAsync] Starts");
                // Token presence comes from the key store. The tenant id is resolved from the
                // token before the UI is built.
                if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                {
                    DependencyService.Get<IActivityHelper>().GetTenantID(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken"));

                    AppManager.Timber.Log(LogSeverity.Info, "[App.OfflineLoginSuccessAsync]] AccessToken Available In Acc_Store");

                    // The expiry is stored as a tick count in text, parsed as a double and
                    // compared with DateTime.Now.Ticks, in 100-nanosecond units. The check reads
                    // PrefManager, while the account's ExpiryTime below is read from the key
                    // store. A missing or unparsable value throws into the catch.
                    AppManager.Timber.Log(LogSeverity.Info, "[App.OfflineLoginSuccessAsync] Accesstoken Expiry Time " + new DateTime(Convert.ToInt64(double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString()))).ToString());
                    if (double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString()) > DateTime.Now.Ticks)
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[App.Validate_LastLogin Online] AccessToken Not Expired");
                        Dictionary<string, string> Params = new Dictionary<string, string>();
                        Params.Add(AppConstants.OAUTH_ACCESS_TOKEN_KEY, AppManager.KeyStoreManager.Get_AccountInfo("AccessToken"));
                        Params.Add(AppConstants.OAUTH_TOKEN_TYPE_KEY, AppManager.KeyStoreManager.Get_AccountInfo("TokenType"));
                        Params.Add(AppConstants.OAUTH_EXPIRY_TIME_MS_KEY, AppManager.KeyStoreManager.Get_AccountInfo("ExpiryTime"));
                        AppManager.GetAppManager().OAuthAccount = new OAuthAccount_VM(AppManager.KeyStoreManager.Get_AccountInfo("UserName"), Params)
                        {
                            ExpiryTime = double.Parse(AppManager.KeyStoreManager.Get_AccountInfo("ExpiryTimeTicks").ToString()),
                        };
                    }


                    VWWebPage DetailPage = new VWWebPage();
                    MasterPage = new HamburgerPage();

                    MainMasterDetailPage = new MasterDetailPage
                    {
                        Detail = DetailPage,
                        Master = MasterPage
                    };
                    MainMasterDetailPage.IsPresented = false;
                    MainMasterDetailPage.MasterBehavior = MasterBehavior.Popover;
                    MainMasterDetailPage.IsPresentedChanged += MainMasterDetailPage_IsPresentedChanged;
                                       
                    // Unlike the online path, the menu container is shown for every user, and
                    // there is no notification, shortcut or geolocation handling.
                    Current.MainPage = MainMasterDetailPage;

                    AppManager.Timber.Log(LogSeverity.Info, "[App.OfflineLoginSuccessAsync] GetBPC Call Starts");
                    // GetBPC gets false as its second argument here. Unlike the online path, it
                    // has no separate try, so an exception skips the page load.
                    await MasterPage.GetBPC(true,false);

                    // An empty AI_List means no offline component is known. The busy indicator is
                    // hidden and no page is loaded.
                    if (AppManager.SelectedServer.AI_List.Count > 0)
                    {
                        DetailPage.LoadOfflineSenchaPage(AppManager.SelectedServer.AI_List[AppManager.SelectedServer.component.ToLower()].sencha_url + SenchaQuery_Params);
                    }
                    else
                    {
                        DetailPage.HideBusy();
                        AppManager.Timber.Log(LogSeverity.Info, "[App.OfflineLoginSuccessAsync] AppManager.SelectedServer.AI_List.Count =0");
                    }
                    
                    AppManager.Timber.Log(LogSeverity.Info, "[App.OfflineLoginSuccessAsync] Ends");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, ex);
            }
        }

        /// <summary>
        /// Loads the menu data when the menu opens and releases it when the menu closes. The
        /// notification count is refreshed only when FCM is on, and a failure there is logged
        /// without stopping the reload.
        /// </summary>
        private async static void MainMasterDetailPage_IsPresentedChanged(object sender, EventArgs e)
        {
            try
            {
                if (MainMasterDetailPage.IsPresented)
                {
                    MasterPage.ReloadDataSource();
                    try
                    {
                        if (AppManager.FCMInitialization)
                        {
                            MasterPage?.UpdateNotificationCount();
                        }                       
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber?.Log(LogSeverity.Error, "[App.MainMasterDetailPage_IsPresentedChanged] Exception in Calling Notification Count", ex);
                    }
                }
                else if (!MainMasterDetailPage.IsPresented)
                {
                    MasterPage.UnloadDataSource();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shows the server list. When the main page is a navigation page whose current page is a
        /// ServerListPage, that page is kept. Any other state, including a null main page or a bare
        /// ServerListPage, gets a new ServerListPage.
        /// </summary>
        public static void LaunchServerList()
        {
            try
            {
                if (Application.Current.MainPage != null &&
                    Application.Current.MainPage is NavigationPage)
                {
                    if (((NavigationPage)Application.Current.MainPage).CurrentPage is ServerListPage)
                    {
                        Application.Current.MainPage = Application.Current.MainPage;
                    }
                    else
                    {
                        Application.Current.MainPage = new ServerListPage();
                    }
                }
                else
                {
                    Application.Current.MainPage = new ServerListPage();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clears IsMasterPageLoaded. When the network is available and the menu container's detail
        /// is the web page, that page is disposed; offline, the method only logs.
        /// </summary>
        public static async Task LogoutAsync()
        {
            try
            {
                AppManager.IsMasterPageLoaded = false;
                // Connectivity is read from the library's Network helper, not from the AppManager
                // flag stored at start-up.
                if (lordaLix.Forms.Library.Network.HasConnectivity())
                {
                    if (Application.Current.MainPage is MasterDetailPage)
                    {
                        MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;
                        if (masterDetailPage.Detail is VWWebPage)
                        {
                            (masterDetailPage.Detail as VWWebPage).Dispose();
                        }
                    }
                }
                else
                {                   
                    AppManager.Timber.Log(LogSeverity.Info, "[App . LogoutAsync] Not Connected to Network");                  
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[App . LogoutAsync] Exception ",ex);
            }
        }

        

        /// <summary>
        /// Sets the resource culture from the platform's current culture, so later lookups of
        /// localised text follow the device language.
        /// </summary>
        public static void SetCultureInfo()
        {
            AppResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        }

        /// <summary>
        /// Online or offline login for the selected server. The argument is replaced with
        /// AppManager.SelectedServer, so every setting read from the discovery JSON lands on the
        /// shared server object. Online, it reads the discovery file, saves the server, publishes
        /// the URLs, checks the security URL against the whitelist, picks a login route and uploads
        /// crash data. Offline, it logs in from the stored login history. Exceptions propagate to
        /// the caller after the busy indicator is hidden.
        /// </summary>
        public async Task LaunchOAuthActivity(ServerInformation_VM selectedServer)
        {
            byte[] ByteCrashData = null;
            try
            {
                selectedServer = AppManager.SelectedServer;
                if (lordaLix.Forms.Library.Network.HasConnectivity())
                {
                    // The discovery file is read from the trimmed base URL joined with the file
                    // name. An empty response skips every setting below, so the server keeps its
                    // earlier URLs.
                    Uri uriResult = new Uri(selectedServer.base_url.Trim());
                    var serverUploadUri = System.IO.Path.Combine(uriResult.ToString(), "unify_discovery.json");
                    var response = await ServiceExecutor.FetchServerDetails(serverUploadUri);
                    if (!string.IsNullOrEmpty(response))
                    {
                        var JResponse = JObject.Parse(response);
                        if (JResponse != null)
                        {
                            // Scan engine: "multi" selects GV and "single" selects Zxing, ignoring
                            // case. Any other value, including an empty one, keeps the previous
                            // setting. Without the key, devices above SDK 28 (Android 10 and
                            // later) get GV and older ones get Zxing.
                            if (((JResponse.GetValue("ScanType", StringComparison.OrdinalIgnoreCase)) != null) )
                            {                               
                                String scantype = (String)JResponse.GetValue("ScanType", StringComparison.OrdinalIgnoreCase);

                                if (!string.IsNullOrEmpty(scantype))
                                {
                                    if (scantype.Equals("multi", StringComparison.OrdinalIgnoreCase))
                                    {
                                        AppManager.ScanType = "GV";
                                    }
                                    else if (scantype.Equals("single", StringComparison.OrdinalIgnoreCase))
                                    {
                                        AppManager.ScanType = "Zxing";
                                    }
                                }
                            }                              
                            else
                            {
                                if ((int)Android.OS.Build.VERSION.SdkInt > 28)
                                {
                                    AppManager.ScanType = "GV";
                                }
                                else
                                {
                                    AppManager.ScanType = "Zxing";
                                }                                    
                            }
                            #region LogFileUpload                            
                            // Values in these blocks are read with explicit JToken casts, so a
                            // value of the wrong type throws and aborts the whole attempt to the
                            // caller. An absent key leaves the current AppManager value unchanged,
                            // unless an else branch sets a default.
                            if ((JResponse.GetValue("MAX_LOG_FILE_SIZE", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.MAX_LOG_FILE_SIZE = (long)JResponse.GetValue("MAX_LOG_FILE_SIZE", StringComparison.OrdinalIgnoreCase);
                            }                                                     
                                #endregion LogFileUpload

                            #region AutoLogOut
                            if ((JResponse.GetValue("AUTOLOGOUT_IN_MINS", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                               
                                AppManager.AUTOLOGOUT_IN_MINS = (int)JResponse.GetValue("AUTOLOGOUT_IN_MINS", StringComparison.OrdinalIgnoreCase);
                            }
                            //send alert before 
                            if ((JResponse.GetValue("AlertBeforeAutoLogout", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.AlertBeforeAutoLogout = (int)JResponse.GetValue("AlertBeforeAutoLogout", StringComparison.OrdinalIgnoreCase);
                            }
                            #endregion AutoLogOut

                            #region DefLogInfo
                            if ((JResponse.GetValue("DefLogInfo", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.DefLogInfo = (bool)JResponse.GetValue("DefLogInfo", StringComparison.OrdinalIgnoreCase);
                            }
                            // Logged even when the key is missing, in which case it shows the
                            // value kept from before.
                            AppManager.Timber.Log(LogSeverity.Info, "[AppManager.DefLogInfo]:: "+ AppManager.DefLogInfo.ToString());
                            #endregion DefLogInfo

                            #region ReceiveCurrentUserNotificationOnly
                            if ((JResponse.GetValue("ReceiveCurrentUserNotificationOnly", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.ReceiveCurrentUserNotificationOnly = (bool)JResponse.GetValue("ReceiveCurrentUserNotificationOnly", StringComparison.OrdinalIgnoreCase);


                            }
                            #endregion ReceiveCurrentUserNotificationOnly

                            #region AppDBCheck For Server Information update
                            // The export option is offered only when the server states a maximum
                            // app database size; otherwise it is hidden.
                            if ((JResponse.GetValue("AppDbMaxSize", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.AppDB_Max_Size = (double)JResponse.GetValue("AppDbMaxSize", StringComparison.OrdinalIgnoreCase);
                                
                                AppManager.IsExportVisible = true;
                            }
                            else
                            {
                                AppManager.IsExportVisible = false;
                            }

                            #endregion AppDBCheck

                            #region anonymous user login code
                            // The anonymous user name is saved in preferences as well as on
                            // AppManager.
                            if ((JResponse.GetValue("AUSERLogin", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.Anonymous_User= (string)JResponse.GetValue("AUSERLogin", StringComparison.OrdinalIgnoreCase);
                                AppManager.PrefManager.AddOrUpdate("Anonymous_User",AppManager.Anonymous_User);
                            }
                            #endregion

                            #region ExportFileType
                            if ((JResponse.GetValue("ExportFileType", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.ExportFileType = (string)JResponse.GetValue("ExportFileType", StringComparison.OrdinalIgnoreCase);
                            }
                            #endregion ExportFileType

                            #region IsCompress
                            if ((JResponse.GetValue("IsCompress", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.IsCompressed = (bool)JResponse.GetValue("IsCompress", StringComparison.OrdinalIgnoreCase);
                            }
                            #endregion

                            #region ServerTrace
                            if ((JResponse.GetValue("ServerTrace", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.ServerTrace = (bool)JResponse.GetValue("ServerTrace", StringComparison.OrdinalIgnoreCase);
                            }
                            #endregion

                            #region CrashlogPath
                            if ((JResponse.GetValue("CrashLogServerPath", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                // The crash log upload path is stored on AppConstants and used by
                                // the crash upload at the end of this method.
                                AppConstants.CrashLog_FilePath = (JResponse.GetValue("CrashLogServerPath", StringComparison.OrdinalIgnoreCase)).ToString();
                            }
                            #endregion

                            #region TrackerInterval
                            if ((JResponse.GetValue("TrackerMinInterval", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.TrackerMinInterval = (int)JResponse.GetValue("TrackerMinInterval", StringComparison.OrdinalIgnoreCase);
                            }

                            if ((JResponse.GetValue("TrackerMaxInterval", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.TrackerMaxInterval = (int)JResponse.GetValue("TrackerMaxInterval", StringComparison.OrdinalIgnoreCase);
                            }
                            #endregion

                            #region Continue Tracking
                            if ((JResponse.GetValue("ContinueTracking", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.Continue_Tracking = (bool)JResponse.GetValue("ContinueTracking", StringComparison.OrdinalIgnoreCase);
                            }
                            #endregion

                            #region NTSpeed
                            // Network speed defaults to "4G" when the server gives none.
                            if ((JResponse.GetValue("NTSpeed", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.NTSpeed = (JResponse.GetValue("NTSpeed", StringComparison.OrdinalIgnoreCase)).ToString();
                                AppManager.Timber.Log(LogSeverity.Info, "[App.NetworkSpeed] = " + AppManager.NTSpeed);
                            }
                            else
                            {
                                AppManager.NTSpeed = "4G";
                            }
                            #endregion

                            #region VersionSSOType
                            // Version, SSO type and hashcode are reset to empty when missing, so
                            // values from an earlier discovery are not kept.
                            if ((JResponse.GetValue("Version", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                selectedServer.version = (JResponse.GetValue("Version", StringComparison.OrdinalIgnoreCase)).ToString();
                            }
                            else { selectedServer.version = ""; }
                            if ((JResponse.GetValue("SSOType", StringComparison.OrdinalIgnoreCase)) != null)                            
                            {
                                selectedServer.sso_type = (JResponse.GetValue("SSOType", StringComparison.OrdinalIgnoreCase)).ToString();
                            }
                            else { selectedServer.sso_type = ""; }
                            #endregion VersionSSOType 

                            #region FCMInitialization
                            // FCM is initialised as soon as the flag reads true. Without the key,
                            // the flag is forced to false and the later notification steps are
                            // skipped.
                            if ((JResponse.GetValue("Notification", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.FCMInitialization = (bool)JResponse.GetValue("Notification", StringComparison.OrdinalIgnoreCase);
                                if (AppManager.FCMInitialization){ await DependencyService.Get<IFCMHelper>().FCMInit(); }
                            }
                            else
                            {
                                AppManager.FCMInitialization = false;
                            }
                            if (AppManager.FCMInitialization)
                            {
                                // The RNS app id is Base64 encoded from UTF-8 and then URL
                                // escaped. For example, "app1" becomes "YXBwMQ==" and then
                                // "YXBwMQ%3D%3D". An empty or missing id sets a fixed fallback
                                // text.
                                if ((JResponse.GetValue("Droid_RNS_AppID", StringComparison.OrdinalIgnoreCase)) != null)
                                {
                                    string rnsAppId = ((JResponse.GetValue("Droid_RNS_AppID", StringComparison.OrdinalIgnoreCase)).ToString());
                                    if (!string.IsNullOrEmpty(rnsAppId))
                                    {
                                        AppManager.RNS_APP_ID = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(rnsAppId)));
                                    }
                                    else
                                    {
                                        AppManager.RNS_APP_ID = "YOUR_RNS_APP_ID";
                                    }
                                }
                                else
                                {
                                    AppManager.RNS_APP_ID = "YOUR_RNS_APP_ID";
                                }
                            }
                            #endregion FCMInitialization

                            #region Secure

                            // Secure turns off screenshots here and, further down, requires the
                            // device passcode before a stored session is reused. A missing key
                            // leaves the previous Secure value.
                            if ((JResponse.GetValue("Secure", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.Secure = (bool)JResponse.GetValue("Secure", StringComparison.OrdinalIgnoreCase);
                                if (AppManager.Secure)
                                {
                                    DependencyService.Get<IActivityHelper>().DisableScreenShot();
                                }
                            }

                            #endregion

                            #region ViewReport

                            if ((JResponse.GetValue("ViewReport", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.ReportView = (bool)JResponse.GetValue("ViewReport", StringComparison.OrdinalIgnoreCase);

                            }

                            #endregion

                            #region RISApiURL

                            Uri uriSerResult;
                            // The three URL blocks share one rule. An absolute URL is used as
                            // given; a relative one is joined to base_url with Path.Combine, so
                            // "svc/api" becomes base_url, a separator, then "svc/api"; an empty or
                            // missing value falls back to base_url.
                            if ((JResponse.GetValue("RISApiURL", StringComparison.OrdinalIgnoreCase)) != null)
                            {  
                                string serviceurlstring = ((JResponse.GetValue("RISApiURL", StringComparison.OrdinalIgnoreCase)).ToString());
                                if (!string.IsNullOrEmpty(serviceurlstring))
                                {
                                    if (Uri.TryCreate(serviceurlstring, UriKind.Absolute, out uriSerResult))
                                    {
                                        selectedServer.service_url = serviceurlstring;
                                    }
                                    else
                                    {
                                        selectedServer.service_url = System.IO.Path.Combine(selectedServer.base_url, serviceurlstring);
                                    }
                                }
                                else
                                {
                                    selectedServer.service_url = selectedServer.base_url;
                                }
                            }
                            else
                            {
                                selectedServer.service_url = selectedServer.base_url;
                            }

                            #endregion RISApiURL

                            #region SenchaURL
                            if ((JResponse.GetValue("SenchaURL", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                string senchaurlstring = ((JResponse.GetValue("SenchaURL", StringComparison.OrdinalIgnoreCase)).ToString());
                                AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity] Launching OAuth Activity senchaUrl =  " + senchaurlstring);
                                if (!string.IsNullOrEmpty(senchaurlstring))
                                {
                                    if (Uri.TryCreate(senchaurlstring, UriKind.Absolute, out uriSerResult))
                                    {
                                        selectedServer.sencha_url = senchaurlstring;
                                    }
                                    else
                                    {
                                        selectedServer.sencha_url = System.IO.Path.Combine(selectedServer.base_url, senchaurlstring);
                                    }
                                }
                                else
                                {
                                    selectedServer.sencha_url = selectedServer.base_url;
                                }
                            }
                            else
                            {
                                selectedServer.sencha_url = selectedServer.base_url;
                            }

                            AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity] Launching OAuth Activity selectedServer.sencha_url =  " + selectedServer.sencha_url);
                            #endregion SenchaURL

                            #region RISSecURL

                            Uri uriSecResult;
                            if ((JResponse.GetValue("RISSecURL", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                String securityurl = ((JResponse.GetValue("RISSecURL", StringComparison.OrdinalIgnoreCase)).ToString());
                                if (!string.IsNullOrEmpty(securityurl))
                                {
                                    if (Uri.TryCreate(securityurl, UriKind.Absolute, out uriSecResult))
                                    {
                                        selectedServer.security_url = securityurl;
                                    }
                                    else
                                    {
                                        selectedServer.security_url = System.IO.Path.Combine(selectedServer.base_url, securityurl);
                                    }
                                }
                                else
                                {
                                    selectedServer.security_url = selectedServer.base_url;
                                }
                            }
                            else
                            {
                                selectedServer.security_url = selectedServer.base_url;
                            }

                            #endregion RISSecURL

                            #region Hashcode
                            if ((JResponse.GetValue("Hashcode", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                selectedServer.hashcode = (JResponse.GetValue("Hashcode", StringComparison.OrdinalIgnoreCase)).ToString();
                            }
                            else { selectedServer.hashcode = ""; }
                            #endregion Hashcode

                            #region WhitelistURL

                            // Whitelist entries are added before the security URL check further
                            // down, which rejects the login when that URL is not whitelisted.
                            if ((JResponse.GetValue("Whitelist", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                WhitelistHelper.AddToWhitelist(JResponse.GetValue("Whitelist", StringComparison.OrdinalIgnoreCase).ToObject<String[]>());
                            }

                            #endregion WhitelistURL

                            #region InitComponent InitService
                            // InitComponent and InitService are paired by index and stored in
                            // AI_List under the lower-cased component, overwriting entries of the
                            // same name. The paired form needs both to be arrays, and InitService
                            // must have at least as many items as InitComponent, or the indexing
                            // throws. Otherwise both are taken as single values. With either key
                            // missing, the component and service name are cleared.
                            if ((JResponse.GetValue("InitComponent", StringComparison.OrdinalIgnoreCase)) != null &&
                                (JResponse.GetValue("InitService", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                if (((JResponse.GetValue("InitComponent", StringComparison.OrdinalIgnoreCase)) is JArray) &&
                                   ((JResponse.GetValue("InitService", StringComparison.OrdinalIgnoreCase)) is JArray))
                                {
                                    JArray jcmparr = (JArray)JResponse.GetValue("InitComponent", StringComparison.OrdinalIgnoreCase);
                                    JArray jsvcarr = (JArray)JResponse.GetValue("InitService", StringComparison.OrdinalIgnoreCase);

                                    for (int i = 0; i < jcmparr.Count; i++)
                                    {
                                        Offline_Info temp = new Offline_Info();
                                        temp.ai_cmp = jcmparr[i].ToString();
                                        temp.ai_svc = jsvcarr[i].ToString();

                                        if(AppManager.SelectedServer.AI_List.ContainsKey(jcmparr[i].ToString().ToLower()))
                                        {
                                            AppManager.SelectedServer.AI_List[jcmparr[i].ToString().ToLower()] = temp;
                                        }
                                        else
                                        {
                                            AppManager.SelectedServer?.AI_List.Add(jcmparr[i].ToString().ToLower(), temp);
                                        }
                                    }
                                }
                                else
                                {
                                    Offline_Info temp = new Offline_Info();
                                    temp.ai_cmp = (JResponse.GetValue("InitComponent", StringComparison.OrdinalIgnoreCase)).ToString();
                                    temp.ai_svc = (JResponse.GetValue("InitService", StringComparison.OrdinalIgnoreCase)).ToString();
                                    AppManager.SelectedServer.AI_List[(JResponse.GetValue("InitComponent", StringComparison.OrdinalIgnoreCase)).ToString().ToLower()] = temp;
                                }
                            }                                                    
                            else
                            {
                                selectedServer.component = "";
                                selectedServer.service_name = "";
                            }
                            #endregion InitComponent InitService

                            #region Transaction Timeout
                            // Seconds become milliseconds, so "30" gives 30000. Negative values
                            // are ignored. Text that does not parse yields 0, which passes the
                            // check and sets a zero timeout.
                            if ((JResponse.GetValue("TransTimeoutInSecs", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                int temptimeout = 0;
                                Int32.TryParse((JResponse.GetValue("TransTimeoutInSecs", StringComparison.OrdinalIgnoreCase)).ToString(), out temptimeout);
                                if (temptimeout >= 0)
                                {
                                    AppManager.ClientTimeOutInMS = temptimeout * 1000;
                                }
                            }
                            #endregion

                            #region GpsAccuracy
                            // TryParse writes straight into gpsaccuracy, so unparsable text sets
                            // 0. Any value below 15 is raised to 15: "8" gives 15, while "20"
                            // stays 20.
                            if ((JResponse.GetValue("GpsAccuracy", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                Double.TryParse((JResponse.GetValue("GpsAccuracy", StringComparison.OrdinalIgnoreCase)).ToString().Trim(), out AppManager.gpsaccuracy);                                

                                if (AppManager.gpsaccuracy < 15)
                                {
                                    AppManager.gpsaccuracy = 15;
                                }
                            }
                            #endregion

                            #region GpsTimeoutInSecs
                            // Same pattern: unparsable text, or a value of zero or less, becomes
                            // 10 seconds.
                            if ((JResponse.GetValue("GpsTimeoutInSecs", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                Int32.TryParse((JResponse.GetValue("GpsTimeoutInSecs", StringComparison.OrdinalIgnoreCase)).ToString(), out AppManager.gpstimeoutinsecs);

                                if (AppManager.gpstimeoutinsecs <= 0)
                                {
                                    AppManager.gpstimeoutinsecs = 10;
                                }
                            }
                            #endregion

                            #region viewdocsinline
                            // Convert.ToBoolean accepts only "True" or "False", in any case; other
                            // text throws. A missing key means false.
                            if ((JResponse.GetValue("viewdocsinline", StringComparison.OrdinalIgnoreCase)) != null)
                            {
                                AppManager.IsViewDocsInline = Convert.ToBoolean((JResponse.GetValue("viewdocsinline", StringComparison.OrdinalIgnoreCase)).ToString());
                            }
                            else
                            {
                                AppManager.IsViewDocsInline = false;
                            }
                            
                            #endregion

                        }
                    }

                    // The updated server object is saved locally before the login route is chosen.
                    DBQueueModel objDBQueue = new DBQueueModel(selectedServer, "", "")
                    {
                        TaskName = "UPD_SERVER_INFO"
                    };

                    await LocalDBHelper.GetQueryListAsync(objDBQueue);
                    

                    // The resolved URLs are passed to AppManager before any login route runs.
                    AppManager.GetAppManager().SetSecurityURL(selectedServer.security_url);
                    AppManager.GetAppManager().SetServiceURL(selectedServer.service_url);
                    AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity] Launching OAuth Activity SetSenchaURL =  " + selectedServer.sencha_url);
                    AppManager.GetAppManager().SetSenchaURL(selectedServer.sencha_url);

                    // Only the security URL is checked against the whitelist. A URL that is not
                    // whitelisted throws, which skips the login route and the crash upload and
                    // reaches the caller.
                    if (WhitelistHelper.IsWhitelistURL(AppManager.SelectedServer.security_url))
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity] Launching OAuth Activity");
                        AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity Online] Server ID = " + selectedServer.id.ToString());

                        // A fresh login history record for this server is used by the
                        // FET_ONLINE_LOGIN and DEL_ONLINE_BPC steps below.
                        AppManager.LastLoginDetails = new LoginHistory();
                        AppManager.LastLoginDetails.server_id = selectedServer.id;
                        AppManager.GetAppManager().OAuthAccount = Validate_LastLogin();
                        
                        #region Modified for Anonymous User Login

                        // Routes: a valid stored session with Secure on and a secured device needs
                        // the passcode (true fetches the login and continues, false clears and
                        // starts OAuth). Secure on without a device lock clears and starts OAuth.
                        // Secure off continues at once. An expired session with a stored token
                        // tries a cookie-based refresh; no cookie, or no token at all, clears and
                        // starts OAuth.
                        if (AppManager.GetAppManager().OAuthAccount !=null)
                        {
                            // Created before ShowPasscode, so a completion source exists before
                            // any passcode result can be reported.
                            _tcs_passcode = new TaskCompletionSource<bool>();

                            bool IsDeviceSecured = AppManager.KeygaurdManager.IsDeviceSecured();
                            if (AppManager.Secure & IsDeviceSecured)
                            {
                                // After the prompt is shown, the method waits until _tcs_passcode
                                // completes; there is no timeout here.
                                await AppManager.KeygaurdManager.ShowPasscode();

                                bool Passcode = await _tcs_passcode.Task;
                                if (Passcode)
                                {
                                    // FET_ONLINE_LOGIN fills LastLoginDetails from the local
                                    // database before the UI is built.
                                    await LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "FET_ONLINE_LOGIN");
                                    await LoginSuccessAsync();

                                }
                                else
                                {
                                    // DEL_ONLINE_BPC runs for this server's login record before
                                    // the OAuth activity is started.
                                    await LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "DEL_ONLINE_BPC");
                                    DependencyService.Get<IActivityHelper>().StartActivity("OAUTH");
                                }
                            }
                            else if (AppManager.Secure && !IsDeviceSecured)
                            {
                                await LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "DEL_ONLINE_BPC");
                                DependencyService.Get<IActivityHelper>().StartActivity("OAUTH");
                            }
                            else if (!AppManager.Secure)
                            {
                                await LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "FET_ONLINE_LOGIN");
                                await LoginSuccessAsync();
                            }
                        }
                        else if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                        {
                            var CookieToken = await AppManager.ActivityHelper.IsCookieAvailable();
                            if (CookieToken != null)
                            {
                                // When the refresh returns false, nothing further happens here:
                                // neither a login nor OAuth is started.
                                var status = await AppManager.ActivityHelper.RefreshToken();
                                if (status)
                                {
                                    await LoginSuccessAsync();
                                }
                            }
                            else
                            {
                                await LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "DEL_ONLINE_BPC");
                                DependencyService.Get<IActivityHelper>().StartActivity("OAUTH");
                            }
                        }
                        else
                        {
                            await LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "DEL_ONLINE_BPC");
                            DependencyService.Get<IActivityHelper>().StartActivity("OAUTH");
                        }
                        #endregion
                    }
                    else
                    {
                        throw new Exception("URL loading failed. Not Whitelisted");
                    }

                    // Crash upload runs only after an online attempt with a stored token.
                    // In-memory crash text is first written into an existing crash file, and then
                    // that file, or its backup when one exists, becomes the upload. Without a
                    // file, the in-memory text is uploaded as it is. The file and the memory copy
                    // are cleared only when the upload returns a non-empty response.
                    if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                    {
                        //to upload crash log if im case  login is done through service or appicon
                        try
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[App]CrashReport Starts");

                            //write log on nextlogin as to get latest log created.
                            if (!string.IsNullOrEmpty(AppManager.AppCrashDatas))
                            {                                
                                ByteCrashData = System.Text.Encoding.UTF8.GetBytes(AppManager.AppCrashDatas);
                            }

                            if (CrashTrackHelper.IsCrashLogFileExist())
                            {
                                if (ByteCrashData != null)
                                {
                                    await CrashTrackHelper.WriteCrashLog(System.Text.Encoding.UTF8.GetString(ByteCrashData, 0, ByteCrashData.Length));
                                }

                                ByteCrashData = CrashTrackHelper.ReadCrashLog();

                                if (CrashTrackHelper.IsCrashLog_BKPExist())
                                {
                                    ByteCrashData = CrashTrackHelper.ReadCrashLog_BKP();
                                }

                            }

                            if (ByteCrashData != null)
                            {
                                // The bytes are uploaded as DCrashLog.txt to CrashLog_FilePath.
                                // Both log lines are written whatever the response is.
                                var UploadResponse = await FileService.UploadFile("DCrashLog.txt", ".txt", ByteCrashData, AppConstants.CrashLog_FilePath);
                                AppManager.Timber.Log(LogSeverity.Warning, "CrashLog uploaded to server");
                                AppManager.Timber.Log(LogSeverity.Info, "[App]CrashReport : crashlog uploaded to server");

                                if (!string.IsNullOrEmpty(UploadResponse))
                                {
                                    CrashTrackHelper.DeleteCrashLogFile();
                                    AppManager.AppCrashDatas = "";
                                }
                            }
                            AppManager.Timber.Log(LogSeverity.Info, "[App]CrashReport Ends");
                        }
                        catch (Exception Ex)
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[App]CrashReport Exception" + Ex);
                        }
                    }
                }
                else
                {
                    AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity] Not Connected to Network,Login Offline Mode!");

                    //write log on offline login as to get latest log created.
                    if (!string.IsNullOrEmpty(AppManager.AppCrashDatas))
                    {
                        try
                        {
                            await CrashTrackHelper.WriteCrashLog(AppManager.AppCrashDatas);
                        }
                        catch (Exception Ex)
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[App] CrashReport Exception: Write AppCrashData to file" + Ex);
                        }
                        finally
                        {
                            AppManager.AppCrashDatas = "";
                        }
                    }


                    var LastLoginDetails = new LoginHistory();
                    AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity] Server ID = " + selectedServer.id.ToString());
                    LastLoginDetails.server_id = selectedServer.id;
                    // FET_OFFLINE_LOGIN fills the record. An id of -1 afterwards means no earlier
                    // login exists for this server, and the user is told to log in online; that
                    // alert is not awaited.
                    await LocalDBHelper.ExecuteOnDBAsync(LastLoginDetails, "FET_OFFLINE_LOGIN");
                    if (LastLoginDetails.id != -1)
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity] Login History Exists");
                        AppManager.LastLoginDetails = LastLoginDetails;
                        // The stored history becomes LastLoginDetails before the offline UI is
                        // built.
                        await OfflineLoginSuccessAsync();
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[App.LaunchOAuthActivity] No Login History exists! Please Login Online");
                        Current.MainPage.DisplayAlert("Warning!!!", "No Login History Exists! Please Login Online.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            } 
            finally
            {                
                // The server list's busy indicator is hidden on every exit, including thrown
                // exceptions.
                if(Application.Current.MainPage is ServerListPage)
                {
                    (Application.Current.MainPage as ServerListPage).HideBusy();
                }
                
            }
        }
       
        /// <summary>
        /// Opens the live camera page only when status is "Start". Its result handler then
        /// continues into LoginSuccessAsync.
        /// </summary>
        public void FaceLogin()
        {
            if (status=="Start")
            {
                VWCameraScanView ObjScan = new VWCameraScanView();
                ObjScan.SetScanType("Face");
                livecam livecameraPage = new livecam();
                livecameraPage.FaceScanResult += LiveCameraPage_FaceScanResult;
                try
                {
                    Current.MainPage = livecameraPage;

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
           
        }

        /// <summary>
        /// Returns a rebuilt OAuth account when a stored access token exists and its expiry tick
        /// count is still in the future; otherwise it returns null. The tenant id is looked up from
        /// the token before the expiry check. A missing or unparsable expiry throws, is logged and
        /// also gives null, which LaunchOAuthActivity handles like an expired session.
        /// </summary>
        private OAuthAccount_VM Validate_LastLogin()
        {
            try
            {
                if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                {
                    DependencyService.Get<IActivityHelper>().GetTenantID(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken"));

                    AppManager.Timber.Log(LogSeverity.Info, "[App.Validate_LastLogin Online] AccessToken Available In Acc_Store");

                    AppManager.Timber.Log(LogSeverity.Info, "[App.Validate_LastLogin] Accesstoken Expiry Time " + new DateTime(Convert.ToInt64(double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString()))).ToString());
                    if (double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString()) > DateTime.Now.Ticks)
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[App.Validate_LastLogin Online] AccessToken Not Expired");
                        Dictionary<string, string> Params = new Dictionary<string, string>();
                        Params.Add(AppConstants.OAUTH_ACCESS_TOKEN_KEY, AppManager.KeyStoreManager.Get_AccountInfo("AccessToken"));
                        Params.Add(AppConstants.OAUTH_TOKEN_TYPE_KEY, AppManager.KeyStoreManager.Get_AccountInfo("TokenType"));
                        Params.Add(AppConstants.OAUTH_EXPIRY_TIME_MS_KEY, AppManager.KeyStoreManager.Get_AccountInfo("ExpiryTime"));
                        return new OAuthAccount_VM(AppManager.KeyStoreManager.Get_AccountInfo("UserName"), Params)
                        {
                            ExpiryTime = double.Parse(AppManager.KeyStoreManager.Get_AccountInfo("ExpiryTimeTicks").ToString())
                        };
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[App.Validate_LastLogin Online] AccessToken Expired!");
                    }
                }
                else
                {
                    AppManager.Timber.Log(LogSeverity.Info, "[App.Validate_LastLogin Online] AccessToken Not Available In Pref.");
                }
                return null;
            }
            catch (Exception Ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[App.GetLastToken] Exception ", Ex);
            }
            return null;
        }
    }
}
