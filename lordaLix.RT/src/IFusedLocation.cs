/*
 * Declares asynchronous start, stop, last-location and permission checks for location updates,
 * plus Unix-timestamp-to-DateTime conversion.
 */
using System;
using System.Threading.Tasks;

namespace lordaLix.RT
{
    public interface IFusedLocation
    {
        Task StartLocationUpdates();
        Task<bool> StopLocationUpdates();
        Task<bool> GetLastLocation();
        DateTime UnixTimeStampToDateTime(long time);
        Task<bool> CheckPermission();
    }
}
