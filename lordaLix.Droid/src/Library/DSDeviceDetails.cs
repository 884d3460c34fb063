/*
 * Answers device queries: battery state and level, RAM, external storage, network type, locale and
 * Android ID. Battery readings come from the sticky battery broadcast, memory from ActivityManager
 * or /proc/meminfo depending on API level, and storage from StatFs on external storage. The memory
 * and storage getters first refresh cached fields, then scale them to megabytes. Network helpers
 * query the active connection afresh on each call.
 */
using Android.App; //To Access Application.
using Android.Content; //To Access BroadcastReceiver
using Android.OS;
using Android.Provider; //To Access Settings.
using Android.Runtime;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSDeviceDetails))]
namespace lordaLix.Droid.Library
{
    public class DSDeviceDetails : Java.Lang.Object, IDeviceDetails
    {

        /// <summary>
        /// Bytes from the last GetMemoryUsage call; both keep their previous value if that call
        /// fails.
        /// </summary>
        private Int64 _TotalSize;
        private Int64 _FreeSize;
        /// <summary>
        /// Kilobytes from the last ReadMemoryDetails call.
        /// </summary>
        private Int64 _AvailMemory;
        private Int64 _TotalMemory;
        /// <summary>
        /// One binary step, applied once when reading memory and once more in the getters.
        /// </summary>
        private const Int64 BYTES = 1024;

        public DSDeviceDetails()
        {
        }
        
        public String GetBatteryStatus()
        {
            try {
                // Registering a null receiver for this action registers nothing and returns the
                // last sticky battery broadcast, so nothing needs unregistering.
                using (IntentFilter iFilter = new IntentFilter("android.intent.action.BATTERY_CHANGED")) {
                    using (Intent battery = Application.Context.RegisterReceiver(null, iFilter)) {
                        int status = battery.GetIntExtra(BatteryManager.ExtraStatus, -1);
                        // Missing extras read as -1, which matches no status or plug type.
                        bool isCharging = ((status == (int)BatteryStatus.Charging) || (status == (int)BatteryStatus.Full));
                        int chargePlug = battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                        bool usbCharge = chargePlug == (int)BatteryPlugged.Usb;
                        bool acCharge = chargePlug == (int)BatteryPlugged.Ac;
                        bool wireless = false;
                        wireless = chargePlug == (int)BatteryPlugged.Wireless;

                        bool isPluggedIn = (usbCharge || acCharge || wireless);
                        string chargingStatus = "";
                        // Plug type wins over status: a device on USB returns "Charging,
                        // USB-Charge" even when its status is Full.
                        if (isPluggedIn) {
                            chargingStatus = "Charging";
                            if (usbCharge)
                                chargingStatus = chargingStatus + ", USB-Charge";
                            else if (acCharge)
                                chargingStatus = chargingStatus + ", AC-Charge";
                            else if (wireless)
                                chargingStatus = chargingStatus + ", Wireless-Charge";
                            else
                                chargingStatus = chargingStatus + ", Other-Charge";
                            return chargingStatus;
                        }
                        // Reached only when no recognised plug type is reported, so the raw status
                        // decides the text.
                        switch (status) {
                            case (int)BatteryStatus.Charging:
                                return "Charging";

                            case (int)BatteryStatus.Discharging:
                                return "Discharging";

                            case (int)BatteryStatus.Full:
                                return "Full";
                            case (int)BatteryStatus.NotCharging:
                                return "NotCharging";
                            default:
                                return "Unknown";
                        }
                    }
                }
            } catch (Exception e) {

                // Any failure, including a null intent, is logged and rethrown to the caller.
                AppManager.Timber.Log(LogSeverity.ERROR, "Ensure you have android.permission.BATTERY_STATS");
                throw e;
            }
        }

        public Double GetBatteryPercentage()
        {
            try {
                using (IntentFilter iFilter = new IntentFilter("android.intent.action.BATTERY_CHANGED")) {
                    using (Intent batteryStatus = Application.Context.RegisterReceiver(null, iFilter)) {
                        int level = batteryStatus.GetIntExtra(BatteryManager.ExtraLevel, -1);
                        int scale = batteryStatus.GetIntExtra(BatteryManager.ExtraScale, -1);
                        // Scales the level to a whole percentage: level 57 of scale 100 gives 57,
                        // and level 3 of scale 4 gives 75.
                        return Math.Floor((level * 100.0) / scale);
                    }
                }
            }
            catch {
                AppManager.Timber.Log(LogSeverity.ERROR, "Ensure you have android.permission.BATTERY_STATS");
                throw;
            }
        }

        public void ReadMemoryDetails()
        {
            // On API 16 and later ActivityManager reports bytes; dividing by BYTES stores
            // kilobytes, matching the other branch's unit.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 16) {
                ActivityManager actManager = (ActivityManager)Xamarin.Essentials.Platform.CurrentActivity.GetSystemService(Context.ActivityService);
                ActivityManager.MemoryInfo memInfo = new ActivityManager.MemoryInfo();
                actManager.GetMemoryInfo(memInfo);
                _TotalMemory = memInfo.TotalMem / BYTES;
                _AvailMemory = memInfo.AvailMem / BYTES;
            } else {
                try {
                    string memInfoFile = "/proc/meminfo";
                    if (System.IO.File.Exists(memInfoFile)) {
                        // Takes the number after the label on the first two lines of
                        // /proc/meminfo, whose values are already in kilobytes; a failed parse
                        // leaves the field at 0.
                        string[] lines = System.IO.File.ReadAllLines(memInfoFile);
                        Int64.TryParse(lines[0].Split(new[] { ' ' },
                                          StringSplitOptions.RemoveEmptyEntries)[1],
                                          out _TotalMemory);
                        Int64.TryParse(lines[1].Split(new[] { ' ' },
                                          StringSplitOptions.RemoveEmptyEntries)[1],
                                          out _AvailMemory);
                    } else {
                        throw new Exception("Memory File not found!");
                    }

                }catch (Exception e) {
                    AppManager.Timber.Log(LogSeverity.ERROR, "Ensure you have sufficient permissions!" + e.Message);
                    throw;
                }
            }
        }

        public Int64 GetTotalMemory()
        {
            ReadMemoryDetails();
			// Converts cached kilobytes to megabytes, e.g. 3,906,250 kB becomes 3,814.
			return _TotalMemory / BYTES;
        }

        public Int64 GetAvailableMemory()
        {
            ReadMemoryDetails();
			return _AvailMemory / BYTES;
        }


        private void GetMemoryUsage()
        {
            try {
                // Exceptions here are swallowed, so the getters then return whatever the fields
                // held before, 0 on the first call.
                StatFs stat = new StatFs(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
                // API 18 added the long-returning block accessors. The older int values are
                // widened to long before multiplying so the product fits.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 18) {
                    _TotalSize = stat.BlockCountLong * stat.BlockSizeLong;
                    _FreeSize = stat.AvailableBlocksLong * stat.BlockSizeLong;
                } else {
                    _TotalSize = (long)stat.BlockCount * (long)stat.BlockSize;
                    _FreeSize = (long)stat.AvailableBlocks * (long)stat.BlockSize;
                }
            }
            catch (Exception) {
            }
        }

        public Int64 GetTotalSize()
        {
            GetMemoryUsage();
            // 1048576 is 1024 times 1024, so 64,000,000,000 bytes gives 61,035 megabytes.
            return _TotalSize / 1048576;
        }

        public Int64 GetAvailableSize()
        {
            GetMemoryUsage();
            return _FreeSize / 1048576;
        }

        private Android.Net.NetworkInfo GetNetworkConnection()
        {
            Android.Net.ConnectivityManager connectivity = (Android.Net.ConnectivityManager)Xamarin.Essentials.Platform.CurrentActivity.GetSystemService(Context.ConnectivityService);
            return connectivity.ActiveNetworkInfo;
        }

        /// <summary>
        /// Builds "Not Connected to network", or the connected text followed by ", WiFi" or ",
        /// MobileNetwork: " plus the mobile subtype name. Other connection types get no suffix.
        /// </summary>
        public String GetNetworkInfo()
        {
            String strNetworkConnection = string.Empty;
            if (isConnected()) {
                strNetworkConnection = strNetworkConnection + "Connected to newtork";
                if (isConnectedWifi())
                    strNetworkConnection = strNetworkConnection + ", WiFi";
                else if (isConnectedMobile()) {
                    strNetworkConnection = strNetworkConnection + ", MobileNetwork: ";
                    Android.Net.NetworkInfo info = GetNetworkConnection();
                    strNetworkConnection = strNetworkConnection + info.SubtypeName;
                }
            }else
                strNetworkConnection = strNetworkConnection + "Not Connected to network";

            return strNetworkConnection;
		}

        /// <summary>
        /// Each helper fetches ActiveNetworkInfo again, so the checks come from separate reads of
        /// the connection state.
        /// </summary>
        private Boolean isConnected()
        {
            Android.Net.NetworkInfo info = GetNetworkConnection();
            return (info != null && info.IsConnected);
		}

        private Boolean isConnectedWifi()
        {
            Android.Net.NetworkInfo info = GetNetworkConnection();
            return (info != null && info.IsConnected && Android.Net.ConnectivityType.Wifi == info.Type);
		}

        private Boolean isConnectedMobile()
        {
            Android.Net.NetworkInfo info = GetNetworkConnection();
            return (info != null && info.IsConnected && Android.Net.ConnectivityType.Mobile == info.Type);
        }

        public string GetDeviceDefaultLanguage()
        {
            // Returns the locale's display name, such as English (United States), rather than a
            // language code.
            return Xamarin.Essentials.Platform.CurrentActivity.Resources.Configuration.Locale.DisplayName;
        }

        public String GetDeviceId()
        {
            try {
                Context ctx = Xamarin.Essentials.Platform.CurrentActivity;
                // With no current activity the application context is used, since only its content
                // resolver is needed.
                if (ctx == null) {
                    ctx = Application.Context;
                }

                // Reads the Settings.Secure ANDROID_ID value for this device.
                string deviceId = Settings.Secure.GetString(ctx.ContentResolver, Settings.Secure.AndroidId);

                return deviceId; 
        }catch (Exception e) {
            throw e;
        }
    }
    
}
}
