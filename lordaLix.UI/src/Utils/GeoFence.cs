using System.Collections.Generic;

namespace lordaLix.UI.Utils
{
    /// <summary>
    /// One circular geofence made by GeoPlugin.AddFences: its centre and radius in metres, the
    /// local tasks to run on entering and on leaving it, and the fence row it came from.
    /// </summary>
    public class GeoFence
    {
        public string fence_id { get; set; }
        public double center_lat { get; set; }
        public double center_lon { get; set; }
        public double radius_m { get; set; }
        public string enter_task_name { get; set; }
        public string exit_task_name { get; set; }
        public Dictionary<string, object> fence_context { get; set; }

        /// <summary>
        /// Registers the fence with the geofence plugin; a fence id started again replaces the
        /// earlier fence.
        /// </summary>
        public void StartMonitoring()
        {
            LocationFencer.StartMonitoring(this);
        }
    }
}
