/*
 * Android side of location services, registered as the Xamarin.Forms dependency for IGetLocation.
 * GetAddress turns coordinates into one comma-joined address line. EnableLocation asks Google Play
 * services to check the high-accuracy location settings, and a completion listener prompts the
 * user if those settings fail. GetGPSTime registers a myLocationListener with the LocationManager
 * for the named provider and keeps it in a static field, so a later GetGPSTime or
 * RemoveLocationUpdates can unregister it. On its first fix, the listener writes the fix time to
 * AppManager.utcTime before completing AppManager.PrintUTCTask, so code awaiting that task can
 * read the time once it completes with true.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using Android.Locations;
using lordaLix.RT;
using System.Threading.Tasks;
using lordaLix.RT.Native.Utils;
using Android.Gms.Location;
using Android.Gms.Common.Apis;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSGeolocation))]
namespace lordaLix.Droid.Library
{
    /// <summary>
    /// Geocoding, location-settings prompt and one-shot GPS time lookup.
    /// </summary>
    public class DSGeolocation : Java.Lang.Object, IGetLocation
    {
        /// <summary>
        /// Static, so it is shared by every DSGeolocation instance. It holds the listener most
        /// recently stored by GetGPSTime and is null until the first call with a non-empty
        /// provider.
        /// </summary>
        private static myLocationListener activeListener;

        public DSGeolocation()
        {
        }

        public async Task<string> GetAddress(double Latitude, double Longitude)
        {

            String sAddress = string.Empty;
            try {
                // Without a network no lookup is made and an empty string is returned.
                if (AppManager.IsNetworkConected) {
                    var placemarks = await Geocoding.GetPlacemarksAsync(Latitude, Longitude);

                    // A null result from the geocoder becomes null through the ?. operator, and an
                    // empty list gives null from FirstOrDefault; both return the empty string.
                    var placemark = placemarks?.FirstOrDefault();
                    if (placemark == null)
                        return sAddress;
                    sAddress = (placemark).ToString();
                    // Missing placemark fields are concatenated as empty, leaving repeated ", "
                    // separators.
                    if (placemark != null)
                        sAddress = placemark.FeatureName
                            + ", " + placemark.SubThoroughfare
                            + ", " + placemark.Thoroughfare
                            + ", " + placemark.SubLocality
                            + ", " + placemark.Locality
                            + ", " + placemark.AdminArea
                            + ", " + placemark.SubAdminArea
                            + ", " + placemark.CountryName
                            + ", " + placemark.CountryCode
                            + ", " + placemark.PostalCode;

                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] FeatureName value: ", placemark.FeatureName);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] SubThoroughfare value: ", placemark.SubThoroughfare);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] Thoroughfare value: ", placemark.Thoroughfare);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] SubLocality value: ", placemark.SubLocality);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] Locality value: ", placemark.Locality);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] SubAdminArea value: ", placemark.SubAdminArea);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] AdminArea value: ", placemark.AdminArea);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] CountryName value: ", placemark.CountryName);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] CountryCode value: ", placemark.CountryCode);
                    AppManager.Timber?.Log(LogSeverity.DEBUG, "[DSGeoLocation:GetAddress] PostalCode value: ", placemark.PostalCode);
                }
            } catch (FeatureNotSupportedException fnsEx) {
                // An unsupported device gets an alert and then the empty address.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" Geocoding is not supported on this device !! ", fnsEx.Message, "OK");
            }
            catch (Exception e) {
                throw e;
            }
            return sAddress;
		}

		public async Task<bool> EnableLocation()
		{
			try {
                // Only starts the settings check; the result arrives later in LocationSettingsCompleteListener, so the
                // returned true does not mean that location is on.
                await Task.Run(() => {
                    // These values only describe the request that the settings are checked
                    // against: a 10000 ms interval, a 5000 ms fastest interval and high accuracy.
                    // No location updates are requested here.
                    LocationRequest request = LocationRequest.Create();
                    request.SetInterval(10000);
                    request.SetFastestInterval(5000);
                    request.SetPriority(LocationRequest.PriorityHighAccuracy);

                    LocationSettingsRequest.Builder builder = new LocationSettingsRequest.Builder()
                        .AddLocationRequest(request);
                    
                    LocationServices.GetSettingsClient(Xamarin.Essentials.Platform.CurrentActivity).CheckLocationSettings(builder.Build())
                        .AddOnCompleteListener(new LocationSettingsCompleteListener<Android.Gms.Location.ILocationListener>());
                });
            }
			catch (Exception e) {
                AppManager.Timber?.Log(LogSeverity.DEBUG, "[EnableLocation] Exception ",e);
				throw e;
			}
            // Task.CompletedTask is always complete, so this returns true whenever no exception
            // has propagated.
            return Task.CompletedTask.IsCompleted;
		}

        /// <summary>
        /// When the settings check fails, shows the system dialog asking the user to enable
        /// location, using request code 3; errors from that step are ignored.
        /// </summary>
        internal class LocationSettingsCompleteListener <ILocationListener> : Java.Lang.Object, Android.Gms.Tasks.IOnCompleteListener
        {
            public void OnComplete(Android.Gms.Tasks.Task task)
            {
                try {
                    // A failure that is not a ResolvableApiException makes this cast throw. That
                    // exception lands in the empty catch, so no dialog is shown.
                    if (!task.IsSuccessful)
                        ((ResolvableApiException)task.Exception).StartResolutionForResult(Xamarin.Essentials.Platform.CurrentActivity, 3);
                }
                catch (Exception)
                {
                    
                }
            }           
        }

        /// <summary>
        /// Asks for background location if it is not granted but continues whatever the user
        /// answers. An empty provider does nothing, and an unknown provider throws.
        /// </summary>
        public async Task GetGPSTime(string prov)
        {
            // The result of the permission request is not read. The method goes on to register the
            // listener whether or not background location was granted.
            var getLocationAlways = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (getLocationAlways != PermissionStatus.Granted)
                await Permissions.RequestAsync<Permissions.LocationAlways>();
            // A new listener is created on every call, even when prov is empty and it is never
            // registered.
            myLocationListener listener = new myLocationListener(Xamarin.Essentials.Platform.CurrentActivity);
            LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
            if (!string.IsNullOrEmpty(prov)) {
                // remove previous subscription
                locationManager.RemoveUpdates(activeListener ?? listener);
                // This is stored before the provider is checked. If the provider is unknown and
                // the method throws, activeListener points to a listener that was never
                // registered.
                activeListener = listener;
                Toast.MakeText(Xamarin.Essentials.Platform.CurrentActivity, "Getting Location Time. This Process May Take Time", ToastLength.Long).Show();
                //getting current time from GPS        
                if (prov.Equals(LocationManager.NetworkProvider, StringComparison.OrdinalIgnoreCase))
                    locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 10, 5, listener);
                else if (prov.Equals(LocationManager.GpsProvider, StringComparison.OrdinalIgnoreCase))
                    locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 0, 0, listener);
                else
                    throw new Exception("No Provider");
            }
        }

        /// <summary>
        /// Removes the listener last registered by GetGPSTime.
        /// </summary>
        public void RemoveLocationUpdates()
        {
            try {
                // With no stored listener, a new instance is passed in; it was never registered,
                // so the call removes nothing.
                myLocationListener listener = activeListener ?? new myLocationListener(Xamarin.Essentials.Platform.CurrentActivity);
                LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
                locationManager.RemoveUpdates(listener);
            }catch (Exception) {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }
    }

    /// <summary>
    /// Records the time of the first fix as UTC text, completes AppManager.PrintUTCTask and then
    /// unregisters itself.
    /// </summary>
    public class myLocationListener : Java.Lang.Object, Android.Locations.ILocationListener
    {
        Android.Content.Context context;
        public myLocationListener(Android.Content.Context context)
        {
            this.context = context;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            try {
                LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
                double latitude = location.Latitude;
                double longitude = location.Longitude;
                long timeOfFix = location.Time;

                // Location.Time is milliseconds since the Unix epoch in UTC, e.g. 0 gives
                // 1970-01-01T00:00:00Z.
                DateTime gpsUTC = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(location.Time);
                // T and Z are copied as literal characters, so a Time of 1000 gives
                // 1970-01-01T00:00:01Z.
                string strGPSTimeUTCallTogether = gpsUTC.ToString("yyyy-MM-ddTHH:mm:ssZ");
                
                AppManager.Timber.Log(LogSeverity.TRACE, " [DSGeoLocation.OnLocationChanged]: UTC Time: " + strGPSTimeUTCallTogether);
                // This is set before the task is completed, so a caller resumed by PrintUTCTask
                // already sees the new time.
                AppManager.utcTime = strGPSTimeUTCallTogether;
                // A task that has already completed keeps its first result.
                AppManager.PrintUTCTask.TrySetResult(true);
                // Unregistering after the first fix means only one time is recorded for each
                // GetGPSTime call. activeListener still refers to this listener, so a later
                // removal of it does nothing.
                locationManager.RemoveUpdates(this);

            }catch (Exception) {
                // Any failure while reading or formatting the fix completes the task with false,
                // unless it has already been completed.
                AppManager.PrintUTCTask.TrySetResult(false);
            }

        }
        /// <summary>
        /// The provider callbacks only show short toasts. They do not touch utcTime or
        /// PrintUTCTask, so a disabled provider leaves the task waiting.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            Toast.MakeText(Xamarin.Essentials.Platform.CurrentActivity, "Provider is Disabled..!", ToastLength.Short).Show();
        }
        public void OnProviderEnabled(string provider)
        {
            Toast.MakeText(Xamarin.Essentials.Platform.CurrentActivity, "Provider is Enabled..!", ToastLength.Short).Show();
        }
        public void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Android.OS.Bundle extras)
        {

            Toast.MakeText(Xamarin.Essentials.Platform.CurrentActivity, "Status Has Been Changed..!", ToastLength.Short).Show();
        }
    }
}
