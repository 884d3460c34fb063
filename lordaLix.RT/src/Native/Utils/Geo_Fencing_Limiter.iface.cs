/*
 * Declares event setup plus starting and stopping of geofence monitoring.
 */
namespace lordaLix.RT.Native.Utils
{
    public interface iGeoFenceLimiter
    {
        void InitEvents();

        void StopMonitor();

        void StartMonitor();
    }
}
