// Stand-in for Xamarin.Essentials: Geolocation, Location, GeolocationRequest and Geocoding. The stand-in device's
// GPS fix comes from a setting: the environment variable LORDALIX_GPS_FIX = "lat,lon" or "lat,lon,accuracy"
// (invariant culture). Without it there is no fix (null, as on a timeout); with LORDALIX_GPS=off the location
// service is disabled (as the Android stand-in's LocationManager reports), and LORDALIX_GPS_MOCK=1 marks the fix
// as coming from a mock provider.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Every location query here is answered synchronously by CurrentFix, which reads the
    /// environment settings again on each call, so a query after a change to a setting sees the
    /// change; Geocoding holds no addresses at all.
    /// </summary>
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5,
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = GeolocationAccuracy.Default;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? VerticalAccuracy { get; set; }
        public double? Speed { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public bool IsFromMockProvider { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// Unlike Xamarin.Essentials, which returns the fix the device last cached, this gives the
        /// same fix as a fresh request would.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(CurrentFix());

        public static Task<Location> GetLocationAsync() => GetLocationAsync(new GeolocationRequest(), CancellationToken.None);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, CancellationToken.None);

        /// <summary>
        /// The request's accuracy and timeout are ignored and the task is already complete, unlike
        /// Xamarin.Essentials, which asks the device for a fix of that accuracy and gives null once
        /// the timeout passes; only a token cancelled before the call has any effect.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(CurrentFix());
        }

        /// <summary>The device's fix as the settings describe it now, or null when there is none.</summary>
        static Location CurrentFix()
        {
            if (string.Equals(Environment.GetEnvironmentVariable("LORDALIX_GPS"), "off", StringComparison.OrdinalIgnoreCase))
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            string fix = Environment.GetEnvironmentVariable("LORDALIX_GPS_FIX");
            if (string.IsNullOrWhiteSpace(fix))
                return null;
            string[] parts = fix.Split(',');
            if (parts.Length < 2 || parts.Length > 3)
                throw new FormatException("LORDALIX_GPS_FIX must be \"lat,lon\" or \"lat,lon,accuracy\": " + fix);
            double[] values = parts.Select(p => double.Parse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            return new Location(values[0], values[1])
            {
                Accuracy = values.Length > 2 ? values[2] : (double?)null,
                IsFromMockProvider = Environment.GetEnvironmentVariable("LORDALIX_GPS_MOCK") == "1",
            };
        }
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string FeatureName { get; set; }
        public string PostalCode { get; set; }
        public string SubLocality { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
        public string SubAdminArea { get; set; }

        public override string ToString() =>
            $"{nameof(FeatureName)}: {FeatureName}, {nameof(Thoroughfare)}: {Thoroughfare}, {nameof(Locality)}: {Locality}, " +
            $"{nameof(AdminArea)}: {AdminArea}, {nameof(CountryName)}: {CountryName}, {nameof(PostalCode)}: {PostalCode}";
    }

    public static class Geocoding
    {
        /// <summary>The stand-in device has no geocoder: no address is known for any point.</summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) =>
            Task.FromResult<IEnumerable<Placemark>>(Array.Empty<Placemark>());
    }
}
