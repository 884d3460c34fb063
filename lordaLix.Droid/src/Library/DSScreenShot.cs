using Android.Graphics;
using Android.Views;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSScreenShot))]
namespace lordaLix.Droid.Library
{
    public class DSScreenShot:IScreenShot
    {

        public async Task<byte[]> CaptureAsync()
        {
            try
            {
                var currentPage = Xamarin.Forms.Application.Current.MainPage;
                // When the side menu is open it is closed first and the method then waits one
                // second so the capture does not include it; the wait does not block the calling thread.
                if (currentPage is MasterDetailPage && ((MasterDetailPage)currentPage).IsPresented)
                {
                    ((MasterDetailPage)currentPage).IsPresented = false;
                    await Task.Delay(1000);
                }
                Android.Views.View v = Xamarin.Essentials.Platform.CurrentActivity.Window.DecorView;
                v.DrawingCacheEnabled = true;

                // The drawing cache is copied into a separate bitmap before caching is disabled,
                // since disabling it can release the cache.
                Bitmap tBitmap = Bitmap.CreateBitmap(v.DrawingCache);

                v.DrawingCacheEnabled = false;
                var stream = new MemoryStream();

                await tBitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, 100, stream);

                return stream.ToArray();
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, ex);
            }
            // Null is returned on failure, so callers must handle a missing image.
            return null;
        }

        /// <summary>
        /// The camera the scanner view has open: "Front" for a face scan, "Back" for a barcode
        /// scan, and an empty string while no camera source is open.
        /// </summary>
        public Task<string> GetCameraType()
        {
            string cameraType = string.Empty;
            try
            {
                if (AppManager.IsCameraSource)
                {
                    cameraType = lordaLix.Forms.Library.CustomControls.VWCameraScanView.Typeofscan == "Face" ? "Front" : "Back";
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, ex);
            }
            return Task.FromResult(cameraType);
        }


    }
}
