/*
 * Restarts location tracking when the system reports that location providers have changed. If GPS
 * or network location is on and the shared flags Gps_location_first and locationprocess are both
 * set, it clears Gps_location_first, loads tracking tasks from the local database and starts
 * tracking for each one. When both providers are off it sets Gps_location_first again, so the next
 * enable triggers one more restart.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;

namespace lordaLix.Droid
{
    /// <summary>
    /// Exported = false stops other apps from invoking this receiver directly, and the filter
    /// matches only the provider-change broadcast.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] { "android.intent.action.PROVIDER_CHANGED" })]

    public class GPSProviderReceiver : BroadcastReceiver
    {
        int count = 0;
        int Loc_Count = 0;
        public lordaLix.RT.Location_VM loc = new lordaLix.RT.Location_VM();
        public async override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // Any other action falls through and does nothing.
                if (LocationManager.ProvidersChangedAction.Equals(intent.Action))
                {
                    // Either provider is enough: for example, GPS off with network on still counts
                    // as enabled.
                    bool isGpsOrNetworkEnabled = ((LocationManager)context.GetSystemService(Context.LocationService)).IsProviderEnabled(LocationManager.GpsProvider) || ((LocationManager)context.GetSystemService(Context.LocationService)).IsProviderEnabled(LocationManager.NetworkProvider);

                    if (isGpsOrNetworkEnabled)
                    {
                        if (RT.AppManager.Gps_location_first)
                        {
                            RT.AppManager.Timber.Log(RT.LogSeverity.Info, " [GPSProviderReceiver.OnReceive] **** Gps is Enabled ");
                            if (RT.AppManager.locationprocess)
                            {
                                try
                                {
                                    // The flag is cleared before the work starts, so later
                                    // broadcasts while location stays enabled do not restart
                                    // tracking again.
                                    RT.AppManager.Gps_location_first = false;

                                    // Awaiting the task lets exceptions from the database load or
                                    // from starting tracking reach the catch below.
                                    await Task.Run(async () =>
                                    {
                                        RT.Library.Geofence.GeoTask_Info_VM Obj_GeoTask_Info_VM = new RT.Library.Geofence.GeoTask_Info_VM();
                                        await RT.Library.LocalDBHelper.ExecuteOnDBAsync(Obj_GeoTask_Info_VM, "FET_GEOTRACK_TASK");

                                        foreach (var Task_Info in Obj_GeoTask_Info_VM.GeoTask_Info_list)
                                        {
                                            // Tasks whose component has no database connection are
                                            // skipped.
                                            if (RT.Library.AppDBConnectionFactory.GetConnection(Task_Info.Tracker_Meta.Component) != null)
                                            {
                                                await UI.Utils.LocationTracker.StartLocationTracking(Task_Info);
                                            }
                                        }
                                       
                                    });
                                }
                                catch (Exception ex)
                                {
                                    RT.AppManager.Timber?.Log(RT.LogSeverity.Error, "[GPSProviderReceiver.OnReceive] Exception" + ex.Message);
                                }
                            }
                        }
                    }
                    else
                    {
                        RT.AppManager.Timber.Log(RT.LogSeverity.Info, " [GPSProviderReceiver.OnReceive] ***** Gps is Disabled ");
                        // This re-arms the restart for the next time a provider is enabled.
                        RT.AppManager.Gps_location_first = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the tracking block go to the console, not to Timber.
                System.Console.WriteLine("[GPSProviderReceiver.OnReceive] Exception " + ex.Message);
            }
        }
    }
}
