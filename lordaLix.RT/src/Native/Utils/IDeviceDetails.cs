using System;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to retreive device details like battery, network, memory etc.
    /// </summary>
    public interface IDeviceDetails
    {
        /// <summary>
        /// Retrieves the current battery status.
        /// </summary>
        /// <returns>A string indicating the battery status.</returns>
        String GetBatteryStatus();

        /// <summary>
        /// Retrieves the current battery percentage.
        /// </summary>
        /// <returns>A double representing the battery percentage.</returns>
        double GetBatteryPercentage();

        /// <summary>
        /// Gets the total memory (RAM) available on the device.
        /// </summary>
        /// <returns>The total memory size in bytes.</returns>
        long GetTotalMemory();

        /// <summary> 
        /// Gets the available memory (RAM) on the device.
        /// </summary>
        /// <returns>The available memory size in bytes.</returns>
        long GetAvailableMemory();

        /// <summary>
        /// Gets the total storage size of the device's internal storage.
        /// </summary>
        /// <returns>The total storage size in bytes.</returns>
        long GetTotalSize();

        /// <summary>
        /// Gets the available storage size on the device's internal storage.
        /// </summary>
        /// <returns>The available storage size in bytes.</returns>
        long GetAvailableSize();

        /// <summary>
        /// Gets information about the network connection.
        /// </summary>
        /// <returns>A string containing information about the network connection.</returns>
        String GetNetworkInfo();

        /// <summary>
        /// Gets the default language set on the device.
        /// </summary>
        /// <returns>The default device language as a string.</returns>
        String GetDeviceDefaultLanguage();

        /// <summary>
        /// Gets the unique ID of the device.
        /// </summary>
        /// <returns>A string containing the device ID.</returns>
        String GetDeviceId();
    }
}
