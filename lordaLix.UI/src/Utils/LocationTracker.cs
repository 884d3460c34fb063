using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Geofence;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace lordaLix.UI.Utils
{
    /// <summary>
    /// Background location tracking. Each started tracker (a stored GeoTask_Info) runs its
    /// "_gtupd" task on its component's database for every fix the platform delivers
    /// (Tracker_timer_Elapsed), with the fix as mstd_tracker_lat / mstd_tracker_lng and the
    /// tracker's id as mstd_tracker_id. Location updates run while at least one tracker is active.
    /// </summary>
    public static class LocationTracker
    {
        private static readonly Dictionary<string, GeoTask_Info> Trackers = new Dictionary<string, GeoTask_Info>();

        public static bool IsTrackerEnabled { get; private set; } = false;

        /// <summary>
        /// Starting a tracker id again replaces the earlier one.
        /// </summary>
        public static async Task StartLocationTracking(GeoTask_Info Task_Info)
        {
            try
            {
                lock (Trackers)
                {
                    Trackers[Task_Info.tracker_id ?? string.Empty] = Task_Info;
                    IsTrackerEnabled = true;
                }
                AppManager.Timber?.Log(LogSeverity.Info, "[LocationTracker.StartLocationTracking] Tracker : " + Task_Info.tracker_id);
                if (!AppManager.Is_GeoTracker_running)
                {
                    // "Location always" is asked for first: updates start only once it is held.
                    if (!AppManager.IsLocationAlways)
                    {
                        await DependencyService.Get<IFusedLocation>().CheckPermission();
                    }
                    await DependencyService.Get<IFusedLocation>().StartLocationUpdates();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[LocationTracker.StartLocationTracking] Exception ", ex);
            }
        }

        public static void StopLocationTracking(string trackerId)
        {
            try
            {
                bool noneLeft;
                lock (Trackers)
                {
                    Trackers.Remove(trackerId ?? string.Empty);
                    noneLeft = Trackers.Count == 0;
                    IsTrackerEnabled = !noneLeft;
                }
                AppManager.Timber?.Log(LogSeverity.Info, "[LocationTracker.StopLocationTracking] Tracker : " + trackerId);
                if (noneLeft)
                {
                    DependencyService.Get<IFusedLocation>().StopLocationUpdates();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[LocationTracker.StopLocationTracking] Exception ", ex);
            }
        }

        /// <summary>
        /// Stops every tracker and the location updates. Without a task (logout) the stored
        /// trackers stay in the System database, so the next login starts them again. With a task
        /// (GeoPlugin.StopAllTracking, "_gtsp") that task runs on each tracker's component and the
        /// tracker's stored row is deleted.
        /// </summary>
        public static async void StopAllLocationTracking(string task = "")
        {
            List<GeoTask_Info> stopped;
            try
            {
                lock (Trackers)
                {
                    stopped = Trackers.Values.ToList();
                    Trackers.Clear();
                    IsTrackerEnabled = false;
                }
                AppManager.Timber?.Log(LogSeverity.Info, "[LocationTracker.StopAllLocationTracking] Trackers : " + stopped.Count);
                await DependencyService.Get<IFusedLocation>().StopLocationUpdates();

                if (!string.IsNullOrEmpty(task))
                {
                    foreach (GeoTask_Info Task_Info in stopped)
                    {
                        Dictionary<string, object> AdditionalInputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        AdditionalInputs["mstd_tracker_id"] = Task_Info.tracker_id;
                        Metadata StopMeta = JsonConvert.DeserializeObject<Metadata>(Task_Info.Tracker_Meta_Json);
                        StopMeta.Task = task;
                        await LocalDBServiceExecutor.ExecuteOnDBAsync(JsonConvert.SerializeObject(AdditionalInputs), StopMeta, AdditionalInputs, false);
                        await LocalDBHelper.ExecuteOnDBAsync(Task_Info, AppConstants.SYS_GEOTRACK_DEL);
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[LocationTracker.StopAllLocationTracking] Exception ", ex);
            }
        }

        /// <summary>
        /// One location fix: every active tracker's task runs in turn with the fix. A failing
        /// tracker is logged and the others still run.
        /// </summary>
        public static async Task Tracker_timer_Elapsed(Location_VM loc)
        {
            List<GeoTask_Info> active;
            lock (Trackers)
            {
                active = Trackers.Values.ToList();
            }
            foreach (GeoTask_Info Task_Info in active)
            {
                try
                {
                    Dictionary<string, object> AdditionalInputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    if (Task_Info.AddtionalInputs != null)
                    {
                        foreach (KeyValuePair<string, object> kv in Task_Info.AddtionalInputs)
                            AdditionalInputs[kv.Key] = kv.Value;
                    }
                    AdditionalInputs["mstd_tracker_lat"] = loc.lat;
                    AdditionalInputs["mstd_tracker_lng"] = loc.lon;
                    AdditionalInputs["mstd_tracker_id"] = Task_Info.tracker_id;

                    string ReqJson = JsonConvert.SerializeObject(AdditionalInputs);
                    AppManager.Timber?.Log(LogSeverity.Debug, "[LocationTracker.Tracker_timer_Elapsed] " + Task_Info.tracker_id + " : " + ReqJson);
                    await LocalDBServiceExecutor.ExecuteOnDBAsync(ReqJson, Task_Info.Tracker_Meta, AdditionalInputs, false);
                }
                catch (Exception ex)
                {
                    AppManager.Timber?.Log(LogSeverity.Error, "[LocationTracker.Tracker_timer_Elapsed] Exception ", ex);
                }
            }
        }
    }
}
