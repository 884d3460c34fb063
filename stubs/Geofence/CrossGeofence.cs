// Stand-in for Xam.Plugin.Geofence: CrossGeofence (namespace Geofence.Plugin) and its implementation. There is
// no location service behind it: it keeps the regions it is given and calls the listener when monitoring starts
// or stops, and on a transition only when the host or a test reports one (GeofenceImplementation.ReportTransition).
using System;
using System.Collections.Generic;
using Geofence.Plugin.Abstractions;

namespace Geofence.Plugin
{
    public static class CrossGeofence
    {
        static readonly object gate = new object();
        static GeofenceImplementation current;

        internal static IGeofenceListener GeofenceListener { get; private set; }

        public static void Initialize<T>(GeofencePriority priority = GeofencePriority.BalancedPower, float smallestDisplacement = 0,
            bool requestNotificationPermission = true, bool requestLocationPermission = true) where T : IGeofenceListener, new()
        {
            lock (gate)
            {
                if (GeofenceListener == null || GeofenceListener.GetType() != typeof(T))
                    GeofenceListener = new T();
                current ??= new GeofenceImplementation();
                current.Priority = priority;
                current.SmallestDisplacement = smallestDisplacement;
            }
        }

        /// <summary>The geofence service; Initialize must have been called first.</summary>
        public static IGeofence Current
        {
            get
            {
                lock (gate)
                {
                    if (current == null)
                        throw new InvalidOperationException("CrossGeofence.Initialize<T> must be called before CrossGeofence.Current is used.");
                    return current;
                }
            }
        }
    }

    public class GeofenceImplementation : IGeofence
    {
        readonly Dictionary<string, GeofenceCircularRegion> regions = new Dictionary<string, GeofenceCircularRegion>();

        public GeofencePriority Priority { get; internal set; }
        public float SmallestDisplacement { get; internal set; }

        public IReadOnlyDictionary<string, GeofenceCircularRegion> Regions
        {
            get { lock (regions) return new Dictionary<string, GeofenceCircularRegion>(regions); }
        }

        public bool IsMonitoring
        {
            get { lock (regions) return regions.Count > 0; }
        }

        public void StartMonitoring(GeofenceCircularRegion region)
        {
            lock (regions)
            {
                regions[region.Id] = region;
            }
            CrossGeofence.GeofenceListener?.OnMonitoringStarted(region.Id);
        }

        public void StopMonitoring(string regionIdentifier)
        {
            bool removed, none;
            lock (regions)
            {
                removed = regions.Remove(regionIdentifier);
                none = regions.Count == 0;
            }
            if (!removed)
                return;
            CrossGeofence.GeofenceListener?.OnMonitoringStopped(regionIdentifier);
            if (none)
                CrossGeofence.GeofenceListener?.OnMonitoringStopped();
        }

        public void StopMonitoringAllRegions()
        {
            lock (regions)
            {
                regions.Clear();
            }
            CrossGeofence.GeofenceListener?.OnMonitoringStopped();
        }

        /// <summary>
        /// Tells the service that the device entered, left or stayed in a region. The listener hears of it when the
        /// region is monitored and asks for that kind of notice; returns whether it was told.
        /// </summary>
        public bool ReportTransition(string regionId, GeofenceTransition transition)
        {
            GeofenceCircularRegion region;
            lock (regions)
            {
                if (regionId == null || !regions.TryGetValue(regionId, out region))
                    return false;
            }
            if ((transition == GeofenceTransition.Entered && !region.NotifyOnEntry) || (transition == GeofenceTransition.Exited && !region.NotifyOnExit))
                return false;
            IGeofenceListener listener = CrossGeofence.GeofenceListener;
            if (listener == null)
                return false;
            listener.OnRegionStateChanged(new GeofenceResult
            {
                RegionId = region.Id,
                Transition = transition,
                Latitude = region.Latitude,
                Longitude = region.Longitude,
            });
            return true;
        }
    }
}
