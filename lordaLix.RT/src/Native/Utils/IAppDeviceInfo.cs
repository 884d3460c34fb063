using System;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to get app and device info.
    /// </summary>
    public interface IAppDeviceInfo
    {
        /// <summary>
        /// Returns app and device information as one string.
        /// </summary>
        String AppDeviceInfo();
    }
}
