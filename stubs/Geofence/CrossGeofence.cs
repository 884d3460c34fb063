// Stand-in for Xam.Plugin.Geofence: CrossGeofence (namespace Geofence.Plugin) and its implementation. There is
// no location service behind it: it keeps the regions it is given and calls the listener when monitoring starts
// or stops, and on a transition when the host reports the device's location (CrossGeofence.ReportLocation: a fix
// inside a region it was not inside is an entry, a fix outside a region it was inside is an exit).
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

        /// <summary>The device is at (latitude, longitude): each monitored region reports its entry or exit, if any.</summary>
        public static void ReportLocation(double latitude, double longitude)
        {
            GeofenceImplementation service;
            lock (gate)
                service = current;
            service?.ReportLocation(latitude, longitude);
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

        readonly HashSet<string> inside = new HashSet<string>();

        internal void ReportLocation(double latitude, double longitude)
        {
            var changes = new List<(string Id, GeofenceTransition Transition)>();
            lock (regions)
            {
                foreach (GeofenceCircularRegion region in regions.Values)
                {
                    bool isInside = Distance(latitude, longitude, region.Latitude, region.Longitude) <= region.Radius;
                    if (isInside && inside.Add(region.Id))
                        changes.Add((region.Id, GeofenceTransition.Entered));
                    else if (!isInside && inside.Remove(region.Id))
                        changes.Add((region.Id, GeofenceTransition.Exited));
                }
            }
            foreach (var change in changes)
                ReportTransition(change.Id, change.Transition);
        }

        /// <summary>The great-circle distance in metres (haversine, mean earth radius).</summary>
        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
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
                inside.Remove(regionIdentifier);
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
                inside.Clear();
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
