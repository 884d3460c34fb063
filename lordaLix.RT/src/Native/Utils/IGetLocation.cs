using System.Threading.Tasks;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle locations.
    /// </summary>
    public interface IGetLocation
    {
        /// <summary>
        /// Resolves a coordinate pair into an address string.
        /// </summary>
        Task<string> GetAddress(double Latitude, double Longitude);

        Task<bool> EnableLocation();

        /// <summary>
        /// Reads GPS time from the named provider.
        /// </summary>
        Task GetGPSTime(string prov);
    }
}
