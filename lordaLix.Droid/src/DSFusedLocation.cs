/*
 * Starts and stops Android fused location tracking and keeps AppManager's tracking flags in step.
 * CheckPermission is meant to run first: it turns on GPS if needed, asks for foreground and then
 * background location access, and sets AppManager.IsLocationAlways, which StartLocationUpdates
 * requires. StartLocationUpdates builds a high-accuracy LocationRequest from AppManager's tracker
 * intervals and registers the FusedLocationProviderCallback made in the constructor.
 * StopLocationUpdates removes that same callback. Is_GeoTracker_running is set true when a request
 * is sent, and false on stop or when the request fails.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Common;
using Android.Gms.Location;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.DSFusedLocation))]
namespace lordaLix.Droid
{
    public class DSFusedLocation : IFusedLocation
    {
        FusedLocationProviderClient FusedClient;
        /// <summary>
        /// Static, so every instance shares the request built by the latest CreateLocationRequest
        /// call. It stays null until CreateLocationRequest has run.
        /// </summary>
        public static LocationRequest locationRequest;
        LocationCallback locationCallback;
        /// <summary>
        /// Converts minutes from AppManager into milliseconds: a TrackerMaxInterval of 5 gives 5 *
        /// 60 * 1000 = 300000 ms as the preferred update interval.
        /// </summary>
        readonly long INTERVAL = (AppManager.TrackerMaxInterval * 60 * 1000);
        /// <summary>
        /// Floor on how often updates may arrive, converted the same way: 2 minutes gives 120000
        /// ms.
        /// </summary>
        readonly long FASTEST_INTERVAL = (AppManager.TrackerMinInterval * 60 * 1000);
         /// <summary>
         /// Maximum wait in milliseconds, 1800000 ms = 30 minutes. Fixes may be held back and
         /// delivered together within this time, which is why the callback loops over a list of
         /// locations.
         /// </summary>
         readonly long Max_time = 1800000;

        public DSFusedLocation()
        {
            FusedClient = LocationServices.GetFusedLocationProviderClient(Android.App.Application.Context);
            // The same callback object goes to both request and removal, so
            // RemoveLocationUpdatesAsync can match what RequestLocationUpdatesAsync registered.
            locationCallback = new FusedLocationProviderCallback(this);

        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. Without Google Play Services
        /// it does nothing, and without IsLocationAlways it only shows a message. Failures inside
        /// RequestLocationUpdates are caught there and never reach this method.
        /// </summary>
        public Task StartLocationUpdates()
        {
            try
            {
                        if (IsGooglePlayServicesInstalled())
                        {

                            if (AppManager.IsLocationAlways)
                            {
                                // Must come before RequestLocationUpdates, which sends the static
                                // locationRequest this call fills.
                                CreateLocationRequest();
                                RequestLocationUpdates();
                            }
                            else
                            {
                                AppManager.Timber?.LogStringWithSnackBar(" Tracking Will Not Start as \"Location Always\" permission is not chosen in settings! Enable it for Location tracking !! ");
                            }

                        }
            }
            catch (Exception e)
            {                
                throw e;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true whenever it finishes without an exception, so the result says nothing about
        /// which permissions were granted. The outcome is read from AppManager.IsLocationAlways
        /// instead.
        /// </summary>
        public async Task<bool> CheckPermission()
        {
            try
            {
                if (!DependencyService.Get<ILocationPermission>().IsLocationServiceEnabled())
                {
                   // Asks the user to switch location on. The check above looks only at the GPS
                   // provider.
                   await DependencyService.Get<IGetLocation>().EnableLocation();
                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.Trace, "[DSFusedLocation] LocationService (GPS) is Enabled " );
                }
                          
                if ((int)Xamarin.Essentials.Platform.CurrentActivity.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == (int)Android.Content.PM.Permission.Granted)//Check Location When In Use
                {
                    if(((int)Xamarin.Essentials.Platform.CurrentActivity.CheckSelfPermission(Android.Manifest.Permission.AccessBackgroundLocation) != (int)Android.Content.PM.Permission.Granted))
                    {
                        AppManager.Timber?.Log(LogSeverity.Trace, "[DSFusedLocation] Location Always Permission is NOT GRANTED , Showing Permission Page");
                        // Task.Run only queues the UI work on the main thread and then finishes.
                        // This await therefore returns before the alert is answered and before
                        // IsLocationAlways is refreshed, so a StartLocationUpdates call made right
                        // after still sees the old flag.
                        await Task.Run(() =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Permissions", "1. For continous / background Location Updates, Please select 'Allow all the time' option in Unify app permission settings \n 2. Go To Battery Option & Select No Restrictions To Make Geo Features Work Properly!!", "OK");
                                AppManager.Timber?.Log(LogSeverity.Trace, "[DSFusedLocation] OpenSettingsUI");
                                // Code 1000 matches DSLocationPermission's
                                // BACKGROUND_LOCATION_PERMISSION_CHECK, the only code for which
                                // OpenSettingsUI asks for background access.
                                DependencyService.Get<ILocationPermission>().OpenSettingsUI(1000);
                                // The flag follows the permission held now; a grant answered
                                // later sets it in MainActivity.OnRequestPermissionsResult.
                                AppManager.IsLocationAlways = await DependencyService.Get<ILocationPermission>().IsLocationAlwaysPermissionGranted();
                            });
                        });

                    }
                    else
                    {
                        AppManager.Timber?.Log(LogSeverity.Trace, "[DSFusedLocation] Already Location Always Permission is NOT GRANTED , Showing Permission Page");
                        AppManager.IsLocationAlways = true;//to Allow StartLocationUpdates() Method to start location Updates
                    }
                                    
                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.Trace, "[DSFusedLocation] LocationWhenInUsePermission is NOT GRANTED , Showing Permission Page");
                    // Foreground access is asked for first. OpenSettingsUI below sends its
                    // background request only if fine location is granted by then, so a denial
                    // here leaves the flag false.
                    await DependencyService.Get<ILocationPermission>().RequestLocationWhenInUsePermission();
                    await Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Permissions", "1. For continous / background Location Updates, Please select 'Allow all the time' option in Unify app permission settings \n 2. Go To Battery Option & Select No Restrictions To Make Geo Features Work Properly!!", "OK");
                            AppManager.Timber?.Log(LogSeverity.Trace, "[DSFusedLocation] OpenSettingsUI");
                            DependencyService.Get<ILocationPermission>().OpenSettingsUI(1000);
                            AppManager.IsLocationAlways = await DependencyService.Get<ILocationPermission>().IsLocationAlwaysPermissionGranted();
                        });
                    });
                }
            }    
            catch (Exception e)
            {
                throw e;
            }
            return Task.CompletedTask.IsCompleted;
        }
        /// <summary>
        /// Clears Is_GeoTracker_running before removal starts, and returns true unless an exception
        /// is thrown.
        /// </summary>
        public async Task<bool> StopLocationUpdates()
        {
            try
            {
                try
                {
                        AppManager.Is_GeoTracker_running=false;
                        AppManager.Timber?.Log(LogSeverity.Trace, "[DSFusedLocation] RemoveLocationUpdatesAsync is called");
                        FusedClient.RemoveLocationUpdatesAsync(locationCallback);
                }
                catch (Exception e)
                {
                
                    throw e;
                }                
            }
            catch (Exception e)
            {
                throw e;
            }
            return Task.CompletedTask.IsCompleted;
        }

        /// <summary>
        /// Awaits the provider's last known location and returns true. The location is not kept,
        /// and errors propagate to the caller.
        /// </summary>
        public async Task<bool> GetLastLocation()
        {
            try
             {                
                    await this.FusedClient.GetLastLocationAsync();
             }
             catch (System.Exception e)
             {
                    throw e;
             }
            return Task.CompletedTask.IsCompleted;
        }

        #region Helper Methods
        /// <summary>
        /// True only for ConnectionResult.Success. A user-resolvable error is logged, and like any
        /// other result it gives false.
        /// </summary>
        private bool IsGooglePlayServicesInstalled()
        {
            try
            {
                int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Android.App.Application.Context);
                if (queryResult == ConnectionResult.Success)
                {
                    AppManager.Timber.Log(LogSeverity.Trace, "[MainActivity] Google Play Services is installed on this device.");
                    return true;
                }

                if (GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
                {
                    string errorString = GoogleApiAvailability.Instance.GetErrorString(queryResult);
                    AppManager.Timber.Log(LogSeverity.Trace, "[MainActivity] There is a problem with Google Play Services on this device.");
                }

                return false;
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Fills the shared static request: preferred interval INTERVAL, floor FASTEST_INTERVAL,
        /// batching up to Max_time and high-accuracy priority.
        /// </summary>
        private void CreateLocationRequest()
        {
            try
            {
                locationRequest = LocationRequest.Create();
                locationRequest.SetInterval(INTERVAL);
                locationRequest.SetFastestInterval(FASTEST_INTERVAL);
                locationRequest.SetMaxWaitTime(Max_time);
                locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// async void, so the caller cannot await it and continues at once. The flag is set before
        /// sending so it reads true while the request is pending, and it is reset if the request
        /// fails. Callbacks run on the looper of the calling thread.
        /// </summary>
        private async void RequestLocationUpdates()
        {
            try
            {
                AppManager.Is_GeoTracker_running = true;
                await FusedClient.RequestLocationUpdatesAsync(locationRequest, locationCallback, Android.OS.Looper.MyLooper());

            }
            catch (System.Exception e)
            {
                AppManager.Is_GeoTracker_running = false;
                AppManager.Timber?.Log(LogSeverity.Trace, "[DSFusedLocation] RequestLocationUpdatesAsync failed: " + e.Message);
            }
        }
        /// <summary>
        /// Reads the value as milliseconds since the Unix epoch in UTC and converts it to the
        /// device's local time: 60000 gives one minute past the epoch, shown in local time. Values
        /// outside DateTimeOffset's range throw and are rethrown.
        /// </summary>
        public DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            try
            {
                System.DateTimeOffset dateTimeOffset = System.DateTimeOffset.FromUnixTimeMilliseconds(unixTimeStamp);
                return dateTimeOffset.LocalDateTime;
            }
            catch (Exception)
            {        
                throw;
            }
        }


        #endregion Helper Methods
    }
}
