// Stand-in for Mono.Android: Android.Locations (the device's location providers and fixes).
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Locations
{
    public enum Availability
    {
        Available = 2,
        OutOfService = 0,
        TemporarilyUnavailable = 1,
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras);
    }

    public class Criteria : Java.Lang.Object
    {
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";
        public const string ProvidersChangedAction = "android.location.PROVIDERS_CHANGED";

        readonly List<ILocationListener> listeners = new List<ILocationListener>();

        /// <summary>The listeners registered for updates (the host delivers fixes to them).</summary>
        public IReadOnlyList<ILocationListener> Listeners => listeners;

        /// <summary>The stand-in device's GPS is on unless LORDALIX_GPS is set to "off".</summary>
        public virtual bool IsProviderEnabled(string provider)
        {
            return !string.Equals(System.Environment.GetEnvironmentVariable("LORDALIX_GPS"), "off", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Registers the listener; with the GPS on, the host's fix (LORDALIX_GPS_FIX) reaches it next, as a first update.</summary>
        public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (listeners)
                if (!listeners.Contains(listener))
                    listeners.Add(listener);
            Location fix = HostFix(provider);
            if (fix == null)
                return;
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                lock (listeners)
                    if (!listeners.Contains(listener))
                        return;
                listener.OnLocationChanged(fix);
            });
        }

        /// <summary>Hands a new fix to every registered listener (the host's "fix" command).</summary>
        public void Deliver(Location location)
        {
            ILocationListener[] targets;
            lock (listeners)
                targets = listeners.ToArray();
            foreach (ILocationListener listener in targets)
                listener.OnLocationChanged(location);
        }

        /// <summary>The device's fix as the setting LORDALIX_GPS_FIX ("lat,lon[,accuracy]") gives it now, timed now; null without
        /// one or with the GPS off (LORDALIX_GPS=off).</summary>
        public static Location HostFix(string provider = GpsProvider)
        {
            if (string.Equals(System.Environment.GetEnvironmentVariable("LORDALIX_GPS"), "off", StringComparison.OrdinalIgnoreCase))
                return null;
            string[] parts = (System.Environment.GetEnvironmentVariable("LORDALIX_GPS_FIX") ?? string.Empty).Split(',');
            if (parts.Length < 2)
                return null;
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            return new Location(provider)
            {
                Latitude = double.Parse(parts[0].Trim(), culture),
                Longitude = double.Parse(parts[1].Trim(), culture),
                Accuracy = parts.Length > 2 ? float.Parse(parts[2].Trim(), culture) : 0,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                IsFromMockProvider = System.Environment.GetEnvironmentVariable("LORDALIX_GPS_MOCK") == "1",
            };
        }

        public virtual void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
                listeners.Remove(listener);
        }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float Speed { get; set; }
        public float Bearing { get; set; }
        public long Time { get; set; }
        public bool IsFromMockProvider { get; set; }
    }
}
