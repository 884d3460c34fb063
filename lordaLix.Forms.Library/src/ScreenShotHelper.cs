/*
 * Captures the screen as a byte array by awaiting the platform IScreenShot service, resolved
 * through DependencyService. Any exception is rethrown to the caller.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using lordaLix.RT.Native.Utils;
using lordaLix.RT;

namespace lordaLix.Forms.Library
{
    public class ScreenShotHelper
    {
        public async static Task<byte[]> CaptureAsync()
        {
            try
            {                             
                return await DependencyService.Get<IScreenShot>().CaptureAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
