/*
 * Receives batches of fused location fixes and passes each one, in order, to
 * LocationTracker.Tracker_timer_Elapsed. Each fix is first copied into the one shared Location_VM
 * field and is logged with a running count. The batch is exposed through AppManager.location_List
 * and cleared after the loop.
 */
using System;
using System.Linq;
using Android.Gms.Location;
using Android.Locations;
using lordaLix.RT;
using lordaLix.UI.Utils;
using Xamarin.Essentials;

namespace lordaLix.Droid
{
    public class FusedLocationProviderCallback : LocationCallback
    {
        readonly MainActivity activity;
        DSFusedLocation dSFusedLocation;
        bool IsLOCAvailable = false;
        int Count = 0;
        /// <summary>
        /// One object reused for every fix. Each iteration overwrites its fields, so the tracker
        /// receives the same instance with new values.
        /// </summary>
        public Location_VM loc = new Location_VM();

        public FusedLocationProviderCallback(MainActivity activity)
        {
            this.activity = activity;
        }

        /// <summary>
        /// Overload used by DSFusedLocation, which passes itself.
        /// </summary>
        public FusedLocationProviderCallback(DSFusedLocation dSFusedLocation)
        {
            this.dSFusedLocation = dSFusedLocation;
        }

        public override void OnLocationAvailability(LocationAvailability locationAvailability)
        {
            base.OnLocationAvailability(locationAvailability);
        }

        private DateTime UnixTimeStampToDateTime(long unixTimeStamp)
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

        /// <summary>
        /// async void, so the provider is not held up by the awaits, and the catch below is the
        /// only handler. An exception in the middle of a batch is logged as Error and skips the
        /// remaining fixes and the Clear.
        /// </summary>
        public async override void OnLocationResult(LocationResult result)
        {
            try
            {
                base.OnLocationResult(result);

                // Null or empty batches are ignored.
                if (result.Locations != null && result.Locations.Any())
                {
                    var batch = result.Locations;
                    AppManager.location_List = batch;
                    AppManager.Timber.Log(LogSeverity.Trace, "[FusedLocationCallback] Locations ILIST Count : " + AppManager.location_List.Count);

                    foreach (Android.Locations.Location location in batch)
                    {
                        AppManager.locationprocess = true;

                        loc.lat = location.Latitude;
                        loc.lon = location.Longitude;
                        loc.speed = location.Speed;
                        loc.altitude = location.Altitude;
                        loc.accuracy = location.Accuracy;
                        // location.Time is milliseconds since the Unix epoch in UTC.
                        loc.time = UnixTimeStampToDateTime(location.Time);
                        
                        // Awaited before the next fix overwrites loc, so the fixes of one batch go
                        // through the tracker one at a time.
                        await LocationTracker.Tracker_timer_Elapsed(loc);
                        AppManager.Timber.Log(LogSeverity.Trace,
                               "[FusedLocationCallback] Location Entry Count : " + Count++);
                        AppManager.Timber.Log(LogSeverity.Trace,
                                   "[FusedLocationCallback] Location Time : " + UnixTimeStampToDateTime(location.Time));
                        AppManager.Timber.Log(LogSeverity.Trace,
                                   "[FusedLocationCallback] Location Latitude : " + location.Latitude);
                        
                    }
                    batch.Clear();
                }
            }
            catch (System.Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[FusedLocationProviderCallback.OnLocationResult] Exception Occured: " + e);
            }    
        }

    }
}
