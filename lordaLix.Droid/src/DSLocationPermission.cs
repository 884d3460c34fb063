/*
 * Answers location permission and GPS questions for the shared code on Android, using
 * Xamarin.Essentials and Android calls. The check methods only read status.
 * RequestLocationWhenInUsePermission shows the system prompt, and OpenSettingsUI sends a runtime
 * request for fine, coarse and background location under request code 1000. Essentials statuses
 * are cast to the app's own PermissionStatus.
 */
using System;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;
using Xamarin.Forms;
using lordaLix.RT;
using Xamarin.Essentials;
using Android.Locations;
using Android.Content;
using Android.App;
using AndroidX.Core.App;
using PermissionStatus = lordaLix.RT.PermissionStatus;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.DSLocationPermission))]
namespace lordaLix.Droid
{
    public class DSLocationPermission : ILocationPermission
    {
       /// <summary>
       /// Used both as the guard in OpenSettingsUI and as the request code the activity receives
       /// with the result. Callers pass the literal 1000 to match it.
       /// </summary>
       public int BACKGROUND_LOCATION_PERMISSION_CHECK = 1000;

        /// <summary>
        /// True if either Always or When In Use access is granted. When In Use is checked only when
        /// Always is not.
        /// </summary>
        public async Task<bool> IsLocationPermissionGranted()
        {
        
            bool isGranted = await Permissions.CheckStatusAsync<Permissions.LocationAlways>() == Xamarin.Essentials.PermissionStatus.Granted;
            if (!isGranted)
            {
                isGranted = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == Xamarin.Essentials.PermissionStatus.Granted;
            }
            if (isGranted)
            {
                return true;
            }
            return false;
        }

        public async Task<bool> IsLocationAlwaysPermissionGranted()
        {
            bool isGranted = await Permissions.CheckStatusAsync<Permissions.LocationAlways>() == Xamarin.Essentials.PermissionStatus.Granted;
            if (isGranted)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Looks only at the GPS provider, so a device with just network location switched on
        /// counts as disabled. A null LocationManager or any other exception gives false.
        /// </summary>
        public bool IsLocationServiceEnabled()
        {
            LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
            try
            {                
                return locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                
            }
            catch (System.Exception e)
            {   
                System.Diagnostics.Debug.WriteLine(" DSLocation Permission ex " + e.Message );
                return false;
                
            }
            
        }

        public bool OpenDeviceLocationSettingsPage()
        {
            try
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                // NewTask is needed because the activity is started from the application context,
                // not from an activity.
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception e)
            {                
                throw ;
            }
            return true;
        }

        public async Task<PermissionStatus> RequestLocationWhenInUsePermission()
        {
            // The cast maps by numeric value, not by member name.
            return (PermissionStatus)await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }

        public async Task<PermissionStatus> CheckLocationWhenInUsePermission()
        {
            return (PermissionStatus)await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        }

        public async Task<PermissionStatus> CheckLocationAlwaysPermission()
        {
            return (PermissionStatus)await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
        }
        /// <summary>
        /// Sends the request only when fine location is held, background location is not, and
        /// requestCode is 1000; otherwise it does nothing. It returns true in both cases, so the
        /// result does not show whether a request was sent.
        /// </summary>
        public bool OpenSettingsUI(int requestCode)
        {
            try
            {
                if ((int)Xamarin.Essentials.Platform.CurrentActivity.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == (int)Android.Content.PM.Permission.Granted
                    && (int)Xamarin.Essentials.Platform.CurrentActivity.CheckSelfPermission(Android.Manifest.Permission.AccessBackgroundLocation) != (int)Android.Content.PM.Permission.Granted
                    && requestCode == BACKGROUND_LOCATION_PERMISSION_CHECK)
                {
                    AppManager.Timber?.Log(LogSeverity.Trace, " Location Settings Permission Page Shown ");
                    ActivityCompat.RequestPermissions(Xamarin.Essentials.Platform.CurrentActivity,
                                                                   new string[] { Manifest.Permission.AccessFineLocation,
                                                                   Manifest.Permission.AccessCoarseLocation,
                                                                   Manifest.Permission.AccessBackgroundLocation
                                                                   }, BACKGROUND_LOCATION_PERMISSION_CHECK);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return true;
        }


    }
}
