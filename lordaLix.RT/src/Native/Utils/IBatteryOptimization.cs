using System.Threading.Tasks;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle battery optimization and permission.
    /// </summary>
    public interface IBatteryOptimization
    {
        /// <summary>
        /// To open the battery optimization settings.
        /// </summary>
        /// <returns></returns>
        Task BatteryOptimization_Settings();

        /// <summary>
        /// To check if device is Ignoring Battery Optimizations.
        /// </summary>
        /// <returns></returns>
        bool IsIgnoringBatteryOptimizations();
    }
}
