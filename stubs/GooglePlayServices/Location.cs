// Stand-in for Xamarin.GooglePlayServices.Location: Android.Gms.Location (fused location provider, settings client).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Tasks;
using Android.OS;

namespace Android.Gms.Location
{
    public interface ILocationListener
    {
        void OnLocationChanged(Android.Locations.Location location);
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;
        public const int PriorityLowPower = 104;
        public const int PriorityNoPower = 105;

        public long Interval { get; private set; } = 3600000;
        public long FastestInterval { get; private set; } = 600000;
        public long MaxWaitTime { get; private set; }
        public int Priority { get; private set; } = PriorityBalancedPowerAccuracy;

        public static LocationRequest Create() => new LocationRequest();

        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
        public LocationRequest SetFastestInterval(long millis) { FastestInterval = millis; return this; }
        public LocationRequest SetMaxWaitTime(long millis) { MaxWaitTime = millis; return this; }
        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
    }

    public sealed class LocationResult : Java.Lang.Object
    {
        public LocationResult(IList<Android.Locations.Location> locations)
        {
            Locations = locations;
        }

        public IList<Android.Locations.Location> Locations { get; }
        public Android.Locations.Location LastLocation => Locations.Count == 0 ? null : Locations[Locations.Count - 1];
    }

    public sealed class LocationAvailability : Java.Lang.Object
    {
        public LocationAvailability(bool isLocationAvailable)
        {
            IsLocationAvailable = isLocationAvailable;
        }

        public bool IsLocationAvailable { get; }
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result)
        {
        }

        /// <summary>
        /// This stub's client never calls it, while Play services also reports availability changes
        /// here.
        /// </summary>
        public virtual void OnLocationAvailability(LocationAvailability locationAvailability)
        {
        }
    }

    /// <summary>Keeps the registered callbacks and the last fix delivered to them: the host's fix (LORDALIX_GPS_FIX) at
    /// each request's interval (the first at once), and each new fix the host delivers (its "fix" command).</summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        readonly List<LocationCallback> callbacks = new List<LocationCallback>();
        readonly Dictionary<LocationCallback, System.Threading.Timer> timers = new Dictionary<LocationCallback, System.Threading.Timer>();

        public IReadOnlyList<LocationCallback> Callbacks => callbacks;

        public Android.Locations.Location LastLocation { get; private set; }

        /// <summary>Hands a fix to every registered callback.</summary>
        public void Deliver(Android.Locations.Location location)
        {
            LastLocation = location;
            foreach (LocationCallback callback in callbacks.ToArray())
                callback.OnLocationResult(new LocationResult(new List<Android.Locations.Location> { location }));
        }

        public virtual System.Threading.Tasks.Task RequestLocationUpdatesAsync(LocationRequest request, LocationCallback callback, Looper looper)
        {
            lock (callbacks)
            {
                if (!callbacks.Contains(callback))
                    callbacks.Add(callback);
                var handler = new Handler(Looper.MainLooper);
                timers.GetValueOrDefault(callback)?.Dispose();
                // The looper argument is ignored and ticks post to the main looper, whereas Play
                // services calls back on the given looper. Only the interval is used, at least
                // 1000 ms, so a 500 ms interval ticks every second. The fastest interval, priority
                // and maximum wait are ignored.
                timers[callback] = new System.Threading.Timer(_ => handler.Post(() => Tick(callback)), null, 0, System.Math.Max(1000, request?.Interval ?? 0));
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        void Tick(LocationCallback callback)
        {
            Android.Locations.Location fix = Android.Locations.LocationManager.HostFix();
            lock (callbacks)
                if (fix == null || !callbacks.Contains(callback))
                    return;
            LastLocation = fix;
            callback.OnLocationResult(new LocationResult(new List<Android.Locations.Location> { fix }));
        }

        public virtual System.Threading.Tasks.Task RemoveLocationUpdatesAsync(LocationCallback callback)
        {
            lock (callbacks)
            {
                callbacks.Remove(callback);
                timers.GetValueOrDefault(callback)?.Dispose();
                timers.Remove(callback);
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Gives only the last fix this client delivered, null before any, not the device's last
        /// known location.
        /// </summary>
        public virtual System.Threading.Tasks.Task<Android.Locations.Location> GetLastLocationAsync() => System.Threading.Tasks.Task.FromResult(LastLocation);
    }

    public sealed class LocationSettingsRequest : Java.Lang.Object
    {
        LocationSettingsRequest(IList<LocationRequest> requests)
        {
            Requests = requests;
        }

        public IList<LocationRequest> Requests { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly List<LocationRequest> requests = new List<LocationRequest>();

            public Builder AddLocationRequest(LocationRequest request)
            {
                requests.Add(request);
                return this;
            }

            public LocationSettingsRequest Build() => new LocationSettingsRequest(requests);
        }
    }

    /// <summary>Checks the device's location settings: fine when the GPS provider is on, else a resolvable failure.</summary>
    public class SettingsClient : Java.Lang.Object
    {
        readonly Context context;

        public SettingsClient(Context context)
        {
            this.context = context;
        }

        public virtual Task CheckLocationSettings(LocationSettingsRequest locationSettingsRequest)
        {
            var source = new TaskCompletionSource();
            var manager = context?.GetSystemService(Context.LocationService) as Android.Locations.LocationManager;
            // Only the GPS provider counts and the request's priorities are ignored; success
            // carries null rather than a LocationSettingsResponse.
            if (manager != null && manager.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider))
                source.SetResult(null);
            else
                source.SetException(new ResolvableApiException("RESOLUTION_REQUIRED", new Intent(Android.Provider.Settings.ActionLocationSourceSettings)));
            return source.Task;
        }
    }

    public static class LocationServices
    {
        static FusedLocationProviderClient fusedClient;

        /// <summary>One fused provider for the app.</summary>
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => fusedClient ??= new FusedLocationProviderClient();

        public static FusedLocationProviderClient GetFusedLocationProviderClient(Activity activity) => GetFusedLocationProviderClient((Context)activity);

        public static SettingsClient GetSettingsClient(Context context) => new SettingsClient(context);

        public static SettingsClient GetSettingsClient(Activity activity) => new SettingsClient(activity);
    }
}
