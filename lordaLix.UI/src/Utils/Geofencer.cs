/*
 * Receives geofence events from the plugin and acts on only two of them. Entering or leaving a
 * region starts that region's task through LocationFencer, keyed by the region id the fence was
 * registered with. Monitoring starts, stops and errors are written to the log, and location
 * changes and app start are ignored.
 */
using System;
using Geofence.Plugin.Abstractions;
using lordaLix.RT;

namespace lordaLix.UI.Utils
{
    /// <summary>
    /// The geofence plugin's listener (CrossGeofence.Initialize&lt;Geofencer&gt; in GeoPlugin): an
    /// entry into or exit from a fence runs that fence's task through LocationFencer; the other
    /// notices are logged.
    /// </summary>
    public class Geofencer : IGeofenceListener
    {
        public void OnRegionStateChanged(GeofenceResult result)
        {
            AppManager.Timber?.Log(LogSeverity.Info, "[Geofencer.OnRegionStateChanged] " + result.RegionId + " : " + result.Transition);
            // The returned task is not awaited, so this returns before the fence's task ends; any
            // other transition is only logged.
            if (result.Transition == GeofenceTransition.Entered)
                LocationFencer.OnFenceTransition(result.RegionId, true);
            else if (result.Transition == GeofenceTransition.Exited)
                LocationFencer.OnFenceTransition(result.RegionId, false);
        }

        public void OnMonitoringStarted(string identifier)
        {
            AppManager.Timber?.Log(LogSeverity.Info, "[Geofencer.OnMonitoringStarted] " + identifier);
        }

        public void OnMonitoringStopped(string identifier)
        {
            AppManager.Timber?.Log(LogSeverity.Info, "[Geofencer.OnMonitoringStopped] " + identifier);
        }

        public void OnMonitoringStopped()
        {
            AppManager.Timber?.Log(LogSeverity.Info, "[Geofencer.OnMonitoringStopped] all");
        }

        public void OnError(string error)
        {
            AppManager.Timber?.Log(LogSeverity.Error, "[Geofencer.OnError] " + error);
        }

        public void OnLocationChanged(GeofenceLocation location)
        {
        }

        public void OnAppStarted()
        {
        }
    }
}
