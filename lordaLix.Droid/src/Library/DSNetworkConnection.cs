/*
 * Reports network connectivity and link bandwidth to shared code and reacts to connectivity
 * broadcasts. One static NetworkBoardcastReceiver, registered in the constructor, calls
 * OnConnectivityChanged. That handler refreshes the static IsConnected flag and, once connected
 * while the geo tracker is idle, starts auto sync and uploads any pending crash log.
 * CheckBandwidth calls Init to refresh the static networkcapability before the speed helpers read
 * it, so Init must run first. Connectivity state lives in statics shared by every instance.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Util;
using Java.Net;
using lordaLix.Droid.Library.Utils;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using System.IO;
using lordaLix.Droid.Library.DependencyServices;
using lordaLix.RT.Library.AutoSync;
using lordaLix.RT.Library;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSNetworkConnection))]
namespace lordaLix.Droid.Library
{
    public class DSNetworkConnection : Java.Lang.Object, INetworkConnection
    {
        private static bool IsConnected = false;
        /// <summary>
        /// Starts true and is only ever set to true in this class, so CheckConnectivity re-queries
        /// the system on every call rather than trusting the cached flag.
        /// </summary>
        private static bool IsConnectionChanged = true;
        private static NetworkBoardcastReceiver receiver = null;
        private static ConnectivityManager connectivity;

      /// <summary>
      /// Capabilities of the active network, captured by Init; the speed helpers read it and throw
      /// while it is null.
      /// </summary>
      public  static NetworkCapabilities networkcapability;
        private ConnectivityManager connectivityManager;
        private WifiManager wifiManager;

        /// <summary>
        /// Each construction registers the shared receiver again and points its ConnectionChanged
        /// callback at this instance, replacing any earlier instance's handler.
        /// </summary>
        public DSNetworkConnection()
        {
            RegisterNetworkChanges();
            receiver.ConnectionChanged = OnConnectivityChanged;
        }

        public bool CheckConnectivity()
        {
            if (IsConnectionChanged || !IsConnected)
                IsConnected = GetIsConnected(ConnectivityManager);
            return IsConnected;
        }

        /// <summary>
        /// Neither reads nor updates the cached flag, and it needs a current activity to reach the
        /// connectivity service.
        /// </summary>
        public bool isConnected()
        {
            ConnectivityManager connectivityManager = (ConnectivityManager)Xamarin.Essentials.Platform.CurrentActivity.GetSystemService(Android.Content.Context.ConnectivityService);
            NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
            return (activeConnection != null) && activeConnection.IsConnected;
        }

        private void Init()
        {
            try
            {
                connectivity = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
                // With no active network the capabilities can be null; the speed helpers then
                // throw, and CheckBandwidth falls to its catch.
                networkcapability = connectivity.GetNetworkCapabilities(connectivity.ActiveNetwork);                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool CheckBandwidth()
        {
            try
            {

                Init();
                // Thresholds in Mbps are keyed by AppManager.NTSpeed, ignoring case; for "4G" the
                // upload minimum is 0.48828125 and the download minimum is 1, while any unlisted
                // value gives 0, which every reading passes.
                AppManager.UPS = (AppManager.NTSpeed.Equals("5G", StringComparison.OrdinalIgnoreCase)) ? 0.9765625f : (AppManager.NTSpeed.Equals("4G", StringComparison.OrdinalIgnoreCase)) ? 0.48828125f : (AppManager.NTSpeed.Equals("3G", StringComparison.OrdinalIgnoreCase)) ? 0.078125f : (AppManager.NTSpeed.Equals("2G", StringComparison.OrdinalIgnoreCase)) ? 0.0390625f : 0f;
                AppManager.DNS = (AppManager.NTSpeed.Equals("5G", StringComparison.OrdinalIgnoreCase)) ? 1.953125f : (AppManager.NTSpeed.Equals("4G", StringComparison.OrdinalIgnoreCase)) ? 1f : (AppManager.NTSpeed.Equals("3G", StringComparison.OrdinalIgnoreCase)) ? 0.09765625f : (AppManager.NTSpeed.Equals("2G", StringComparison.OrdinalIgnoreCase)) ? 0.078125f : 0f;
                // Both directions must meet their minimum; on "4G", 2048 Kbps down and 512 Kbps up
                // give 2.0 and 0.5 Mbps and pass, while 900 Kbps down gives about 0.88 and fails
                // with a snackbar.
                if (DownloadSpeedMbps() >= AppManager.DNS && UploadSpeedMbps() >= AppManager.UPS)
                {
                    return true;
                }
                else
                {
                    AppManager.Timber?.LogStringWithSnackBar("Your Network Connectivity is Slow. It may take Some time to load");
                    return false;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Info, "[DSNetworkConnection] CheckConnectivitySpeed " + ex.Message);
            }
            // Any exception, including a null NTSpeed or missing capabilities, ends here and
            // reports the bandwidth as sufficient.
            return true;
        }

        /// <summary>
        /// Converts the reported downstream Kbps to Mbps by dividing by 1024, so 10240 Kbps gives
        /// 10; it reads the static capabilities that Init set.
        /// </summary>
        private static float DownloadSpeedMbps()
        {
            int bandwidth = 0;
            try
            {
                bandwidth = DSNetworkConnection.networkcapability.LinkDownstreamBandwidthKbps;

                AppManager.Timber?.Log(LogSeverity.Info, "[DSNetworkConnection] - DownloadSpeed in Mbps = " + (bandwidth / 1024f));

                return (bandwidth / 1024f);


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same conversion, applied to the upstream figure.
        /// </summary>
        private static float UploadSpeedMbps()
        {
            int bandwidth = 0;
            try
            {
                bandwidth = DSNetworkConnection.networkcapability.LinkUpstreamBandwidthKbps;

                AppManager.Timber?.Log(LogSeverity.Info, "[DSNetworkConnection] - UploadSpeed in Mbps = " + (bandwidth / 1024f));

                return (bandwidth / 1024f);

                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// async void because it is invoked as a receiver callback; exceptions from the sync start
        /// are logged since no caller could observe them.
        /// </summary>
        async private void OnConnectivityChanged()
        {
            // The flag is recomputed before any follow-up work, so CheckConnectivity callers see
            // the new state.
            IsConnectionChanged = true;
            IsConnected = GetIsConnected(ConnectivityManager);
            if (!IsConnected)
            {
                AppManager.Timber?.Log(LogSeverity.Error, " Not Connected to Network!!");
            }
            else
            {
                AppManager.Timber?.Log(LogSeverity.Success, " *** Connected to Network");
                // Follow-up work runs only while the geo tracker is not running, and sync starts
                // only if the selected server has entries in AI_List.
                if (!AppManager.Is_GeoTracker_running)
                {
                    if (AppManager.SelectedServer.AI_List.Count > 0)
                    {
                        try
                        {
                            // The connection index for the selected component is looked up and
                            // handed to the sync thread; a failure is logged so that the crash log
                            // upload below still runs.
                            int connectionIndex = AppDBConnectionFactory.GetConnectionIndex(AppManager.SelectedServer.component);
                            AutoSyncHelper.StartSyncThread(AppManager.SelectedServer.component, connectionIndex);
                        }
                        catch(Exception ex)
                        {
                            AppManager.Timber?.Log(LogSeverity.Error, "[DSNetworkConnection.OnConnectivityChanged] StartSyncThread Exception:" + ex.Message);
                        }
                    }
                    // Upload Crash log File if Available
                    var internalStorage = AppManager.StorageHelper?.InternalStorage;
                    // Skipped when the storage helper is missing or gives no internal storage
                    // path.
                    if (!string.IsNullOrEmpty(internalStorage))
                    {
                        try
                        {
                            byte[] fileToSend = null;
                            var LogFileFolder = Path.Combine(internalStorage, "Library");
                            var LogFilePath = Path.Combine(LogFileFolder, "CrashLog.txt");
                            var LogFilePath_BKP = Path.Combine(LogFileFolder, "CrashLog_BKP.txt");
                            if (File.Exists(LogFilePath))
                            {
                                // When a backup exists, the current log is appended to it, the
                                // combined backup is sent and the current log is deleted at once,
                                // so after a failed upload its content survives only in the
                                // backup.
                                if (File.Exists(LogFilePath_BKP))
                                {
                                    AppManager.Timber.Log(LogSeverity.Info,"[DSNetworkConnection.OnConnectivityChanged] CrashLog Upload: CrashLog_BKP exist, Combine bkp file with crashlog and read datas to upload");
                                    File.AppendAllText(LogFilePath_BKP, File.ReadAllText(LogFilePath));
                                    fileToSend = File.ReadAllBytes(LogFilePath_BKP);
                                    File.Delete(LogFilePath);
                                    AppManager.Timber.Log(LogSeverity.Info, "[DSNetworkConnection.OnConnectivityChanged] CrashLog Upload: Crashlog datas ready to upload");
                                }
                                else
                                {
                                    AppManager.Timber.Log(LogSeverity.Info, "[DSNetworkConnection.OnConnectivityChanged] CrashLog Upload: read crashlogfile");
                                    fileToSend = File.ReadAllBytes(LogFilePath);
                                }
                                AppManager.Timber.Log(LogSeverity.Info, "[DSNetworkConnection.OnConnectivityChanged] CrashLog Upload: Starts");
                                // Uploads under the name DCrashLog.txt to
                                // AppConstants.CrashLog_FilePath; a non-empty result code counts
                                // as success.
                                string resultCode = await FileService.UploadFile("DCrashLog.txt", ".txt", fileToSend, AppConstants.CrashLog_FilePath);
                                AppManager.Timber.Log(LogSeverity.Success, "Crash Log uploaded to server");
                                // Files are removed only on success; with an empty code, whichever
                                // files remain are kept for a later reconnect.
                                if (!string.IsNullOrEmpty(resultCode)) {
                                    //Delete File if File Upload is successfull
                                    if (File.Exists(LogFilePath)){
                                        File.Delete(LogFilePath);
                                    }
                                    //Delete Backup File
                                    if (File.Exists(LogFilePath_BKP))
                                    {
                                        File.Delete(LogFilePath_BKP);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[DSNetworkConnection.OnConnectivityChanged]CrashReport Exception:" + ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the static receiver when one exists, but registers it with the application
        /// context on every call.
        /// </summary>
        public static void RegisterNetworkChanges()
        {
            if (receiver == null)
                receiver = new NetworkBoardcastReceiver();

            Android.App.Application.Context.RegisterReceiver(receiver, new IntentFilter(Android.Net.ConnectivityManager.ConnectivityAction));
        }

        /// <summary>
        /// Unregisters the receiver and drops its callback but keeps the object, so a later
        /// RegisterNetworkChanges reuses it and a new constructor must set ConnectionChanged again.
        /// </summary>
        public static void UnRegisterNetworkChanges()
        {
            if (receiver != null)
            {
                Android.App.Application.Context.UnregisterReceiver(receiver);

                if (receiver.ConnectionChanged != null)
                    receiver.ConnectionChanged = null;
            }
        }

        /// <summary>
        /// Refetches the system service when none is cached or its Java handle has been released,
        /// that is, when Handle is IntPtr.Zero.
        /// </summary>
        private ConnectivityManager ConnectivityManager
        {
            get
            {
                if ((connectivityManager == null) || (connectivityManager.Handle == IntPtr.Zero))
                    connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);

                return connectivityManager;
            }
        }

        private WifiManager WifiManager
        {
            get
            {
                if ((wifiManager == null) || (wifiManager.Handle == IntPtr.Zero))
                    wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);

                return wifiManager;
            }
        }

        /// <summary>
        /// On Lollipop and later the manager argument is ignored and the current activity's service
        /// is queried, with no active network giving false. Older versions scan every network and
        /// return true on the first connected one. Errors are logged and read as disconnected.
        /// </summary>
        public static bool GetIsConnected(ConnectivityManager manager)
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    ConnectivityManager connectivityManager = (ConnectivityManager)Xamarin.Essentials.Platform.CurrentActivity.GetSystemService(Android.Content.Context.ConnectivityService);
                    if (connectivityManager != null)
                    {
                        var activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
                        if (activeNetworkInfo != null)
                        {
                            return (activeNetworkInfo != null) && activeNetworkInfo.IsConnected;
                        }
                    }                    
                }
                else {
                    var activeConnections = manager.GetAllNetworkInfo();
                    foreach (NetworkInfo connection in activeConnections)
                    {
                        if (connection?.IsConnected ?? false)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "DSNetworkConnection.GetIsConnected" + ex.Message);
                return false;
            }
        }

    }
}
