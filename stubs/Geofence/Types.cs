// Stand-in for Xam.Plugin.Geofence: the types of Geofence.Plugin.Abstractions that the app uses (the listener
// interface, regions, results, transitions, priorities).
using System;
using System.Collections.Generic;

namespace Geofence.Plugin.Abstractions
{
    public enum GeofencePriority
    {
        HighAccuracy,
        BalancedPower,
        LowPower,
    }

    public enum GeofenceTransition
    {
        Entered,
        Exited,
        Stayed,
        Unknown,
    }

    public class GeofenceCircularRegion
    {
        public GeofenceCircularRegion(string id, double centerLatitude, double centerLongitude, double radius)
        {
            Id = id;
            Latitude = centerLatitude;
            Longitude = centerLongitude;
            Radius = radius;
        }

        public string Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Radius in metres.</summary>
        public double Radius { get; set; }
        public bool NotifyOnEntry { get; set; } = true;
        public bool NotifyOnExit { get; set; } = true;
    }

    public class GeofenceLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public DateTime Date { get; set; }
    }

    public class GeofenceResult
    {
        public string RegionId { get; set; }
        public GeofenceTransition Transition { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeofenceListener
    {
        void OnMonitoringStarted(string identifier);
        void OnMonitoringStopped(string identifier);
        void OnMonitoringStopped();
        void OnRegionStateChanged(GeofenceResult result);
        void OnError(string error);
        void OnLocationChanged(GeofenceLocation location);
        void OnAppStarted();
    }

    public interface IGeofence
    {
        IReadOnlyDictionary<string, GeofenceCircularRegion> Regions { get; }
        bool IsMonitoring { get; }
        void StartMonitoring(GeofenceCircularRegion region);
        void StopMonitoring(string regionIdentifier);
        void StopMonitoringAllRegions();
    }
}
