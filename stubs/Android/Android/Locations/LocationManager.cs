// Stand-in for Mono.Android: Android.Locations (the device's location providers).
using System;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        /// <summary>The stand-in device's GPS is on unless LORDALIX_GPS is set to "off".</summary>
        public bool IsProviderEnabled(string provider)
        {
            return !string.Equals(Environment.GetEnvironmentVariable("LORDALIX_GPS"), "off", StringComparison.OrdinalIgnoreCase);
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
    }
}
