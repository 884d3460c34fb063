using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Geofence.Plugin;
using Geofence.Plugin.Abstractions;
using lordaLix.RT;
using lordaLix.RT.Library;
using Newtonsoft.Json;

namespace lordaLix.UI.Utils
{
    /// <summary>
    /// Keeps the monitored geofences by id and hands them to the geofence plugin. When the plugin
    /// reports a transition (through Geofencer) the fence's enter or exit task runs on the local
    /// database, with the fence row as its input.
    /// </summary>
    public static class LocationFencer
    {
        private static readonly Dictionary<string, GeoFence> Fences = new Dictionary<string, GeoFence>();

        internal static void StartMonitoring(GeoFence fence)
        {
            lock (Fences)
            {
                Fences[fence.fence_id] = fence;
            }
            CrossGeofence.Current.StartMonitoring(new GeofenceCircularRegion(fence.fence_id, fence.center_lat, fence.center_lon, fence.radius_m)
            {
                NotifyOnEntry = true,
                NotifyOnExit = true
            });
            AppManager.Timber?.Log(LogSeverity.Info, "[LocationFencer.StartMonitoring] Fence : " + fence.fence_id);
        }

        public static void StopMonitoring(string fenceId)
        {
            lock (Fences)
            {
                Fences.Remove(fenceId);
            }
            CrossGeofence.Current.StopMonitoring(fenceId);
            AppManager.Timber?.Log(LogSeverity.Info, "[LocationFencer.StopMonitoring] Fence : " + fenceId);
        }

        public static void StopMonitoringAll()
        {
            lock (Fences)
            {
                Fences.Clear();
            }
            CrossGeofence.Current.StopMonitoringAllRegions();
            AppManager.Timber?.Log(LogSeverity.Info, "[LocationFencer.StopMonitoringAll]");
        }

        /// <summary>
        /// Runs the enter (entered true) or exit task of a monitored fence; an unknown fence id is
        /// only logged. The task runs on the selected server's component database.
        /// </summary>
        internal static async Task OnFenceTransition(string fenceId, bool entered)
        {
            try
            {
                GeoFence fence;
                lock (Fences)
                {
                    Fences.TryGetValue(fenceId ?? string.Empty, out fence);
                }
                if (fence == null)
                {
                    AppManager.Timber?.Log(LogSeverity.Warn, "[LocationFencer.OnFenceTransition] Fence not monitored : " + fenceId);
                    return;
                }
                Dictionary<string, object> AdditionalInputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (fence.fence_context != null)
                {
                    foreach (KeyValuePair<string, object> kv in fence.fence_context)
                        AdditionalInputs[kv.Key] = kv.Value;
                }
                Metadata FenceMeta = new Metadata
                {
                    Component = AppManager.SelectedServer.component,
                    Task = entered ? fence.enter_task_name : fence.exit_task_name,
                    // Not a standard (sync) task: the enter / exit task's writes run.
                    Task_Type = string.Empty
                };
                AppManager.Timber?.Log(LogSeverity.Info, "[LocationFencer.OnFenceTransition] " + fenceId + " : " + FenceMeta.Task);
                await LocalDBServiceExecutor.ExecuteOnDBAsync(JsonConvert.SerializeObject(AdditionalInputs), FenceMeta, AdditionalInputs, false);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[LocationFencer.OnFenceTransition] Exception ", ex);
            }
        }
    }
}
