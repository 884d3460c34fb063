/*
 * Supplies the device position to shared code as a Location_VM, and offers helpers to check or
 * request location permission and to test whether a fresh fix is mocked. GetLocationAsync tries
 * the last known position first. When there is none, it takes a live fix that can be cancelled
 * through AppManager.cancellationtoken. When the fix comes from a mock provider while
 * AppManager.Secure is set, it returns all-zero values instead. The location_ess field keeps the
 * latest raw fix between calls. GetLocationAsync logs failures instead of throwing them, while
 * IsMock passes them to the caller.
 */
using System;
using System.Threading.Tasks;
using Android.Locations;
using Android.OS;
using Android.Renderscripts;
using Java.Util.Functions;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Android.Icu.Text.CaseMap;
using lordaLix.RT;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;
[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSGeoTracker))]
namespace lordaLix.Droid.Library
{
    public class DSGeoTracker : IGeoTracker
    {
        static Criteria criteria = new Criteria();
        private Xamarin.Essentials.Location location_ess;
        /// <summary>
        /// LocationAlways is checked first and LocationWhenInUse only when that is not granted, so
        /// either grant gives true; the caller gets a plain bool, not the detailed status.
        /// </summary>
        public async Task<bool> IsLocationPermissionGranted()
        {
            var isPermissionGranted = await Permissions.CheckStatusAsync<Permissions.LocationAlways>() == PermissionStatus.Granted;
            if (!isPermissionGranted) { isPermissionGranted = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted; }

            if (isPermissionGranted)
                return true;

            return false;
        }
        /// <summary>
        /// Requests only the when-in-use level, though IsLocationPermissionGranted also accepts an
        /// always grant.
        /// </summary>
        public async Task<PermissionStatus> RequestLocationPermission()
        {
            return await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }
        public async Task<PermissionStatus> CheckLocationPermission()
        {
            return await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        }

        public async Task<Location_VM> GetLocationAsync()
        {
            Location_VM location = null;
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));          
                // A new token source replaces the shared one on every call, so cancelling through
                // AppManager.cancellationtoken affects only the most recent live fix.
                AppManager.cancellationtoken = new System.Threading.CancellationTokenSource();            
                // The cached position is used as is, with no age check, so a live fix is taken
                // only when the device has no last known location.
                location_ess = await Geolocation.GetLastKnownLocationAsync();
                if(location_ess == null)
                {
                    location_ess = await Geolocation.GetLocationAsync(new GeolocationRequest(), AppManager.cancellationtoken.Token);
                }

                if (location_ess != null)
                {
                    bool bDebug = false;
                    AppManager.Timber?.Log(LogSeverity.Info, "DSGeoTracker AppManager.Secure: "+AppManager.Secure);
                    AppManager.Timber?.Log(LogSeverity.Info, "DSGeoTracker bDebug " + bDebug);
                    if (AppManager.NetworkHelper.CheckConnectivity()) {
                        AppManager.Timber?.Log(LogSeverity.Info, " Connectivity is available ");
                    } else {
                        AppManager.Timber?.Log(LogSeverity.Info, " Connectivity is not available ");
                    }
                    // A fix passes through unless it is mocked and AppManager.Secure is true; for
                    // example, a mocked fix with Secure false still returns its coordinates.
                    // bDebug is a local set to false, so it never widens the condition.
                    if ((!location_ess.IsFromMockProvider || !AppManager.Secure) || bDebug)
                    {
                       
                        Console.WriteLine($"Latitude: {location_ess.Latitude}, Longitude: {location_ess.Longitude}, Altitude: {location_ess.Altitude}");
                        AppManager.Timber?.Log(LogSeverity.Info, $"Latitude: {location_ess.Latitude}, Longitude: {location_ess.Longitude}, Altitude: {location_ess.Altitude}");
                        AppManager.Timber.Log(" Locations values got ");
                        location = new Location_VM
                        {
                            lat = location_ess.Latitude,
                            lon = location_ess.Longitude,
                            accuracy = location_ess.Accuracy,
                            altitude = location_ess.Altitude,
                            altitude_accuracy = location_ess.VerticalAccuracy,
                            speed = location_ess.Speed
                        };

                        AppManager.Timber?.Log(" Locations values got ");

                    }
                    else
                    {
                        // In secure mode a mocked fix is replaced by zeros and a snackbar message,
                        // so callers see 0,0 instead of the spoofed position.
                        location = new Location_VM
                        {
                            lat = 0,
                            lon = 0,
                            accuracy = 0,
                            altitude = 0,
                            altitude_accuracy = 0,
                            speed = 0
                        };

                        AppManager.Timber?.LogStringWithSnackBar("Location Entries Mocked!!");
                    }
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "DSGeoTracker GetLocationAsync --> FeatureNotSupportedException : " + fnsEx.Message);
            }
            catch (FeatureNotEnabledException fneEx)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "DSGeoTracker GetLocationAsync --> FeatureNotEnabledException : " + fneEx.Message);
            }
            catch (PermissionException pEx)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "DSGeoTracker GetLocationAsync --> PermissionException : " + pEx.Message);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "DSGeoTracker GetLocationAsync --> Unable to get location: " + ex.Message);
            }
            finally
            {
                // Ensures a non-null result: when no fix was found or an exception was caught,
                // callers get a default Location_VM.
                if (location == null)
                    location = new Location_VM();
            }
            return location;
        }

        /// <summary>
        /// Checks the grant through the ILocationPermission dependency service and, when not
        /// granted, asks IGetLocation to enable location before taking a fresh fix; unlike
        /// GetLocationAsync, any exception reaches the caller.
        /// </summary>
        public async Task<bool> IsMock()
        {
            try
            {
                

                bool isLocationPermissionGranted = await Xamarin.Forms.DependencyService.Get<ILocationPermission>().IsLocationPermissionGranted();
                if (!isLocationPermissionGranted)
                {
                    await Xamarin.Forms.DependencyService.Get<lordaLix.RT.Native.Utils.IGetLocation>().EnableLocation();
                }

                
                var currentLocation = await Xamarin.Essentials.Geolocation.GetLocationAsync();

                

                if (currentLocation.IsFromMockProvider)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                throw;
            }
           
           
        }

    }
}
