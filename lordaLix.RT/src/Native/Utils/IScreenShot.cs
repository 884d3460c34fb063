using System.Threading.Tasks;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to be allowed to take screen shots and fetch properties of the camera.
    /// </summary>
    public interface IScreenShot
    {
        /// <summary>
        /// To take screen shot on the device.
        /// </summary>
        /// <returns></returns>
        Task<byte[]> CaptureAsync();

        /// <summary>
        /// To check active camera in use.
        /// </summary>
        /// <returns></returns>
        Task<string> GetCameraType();
    }
}
