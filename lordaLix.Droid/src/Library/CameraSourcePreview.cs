using System;
using Android.Content;
using Android.Gms.Vision;
using Android.Util;
using Android.Views;
using lordaLix.RT;

namespace lordaLix.Droid.Library
{
    /// <summary>
    /// The camera preview of the scanner layout (layout Barcode, id camera_preview): starts the camera
    /// source whose frames go to the detector, with the graphic overlay laid on top.
    /// </summary>
    public class CameraSourcePreview : ViewGroup
    {
        private CameraSource mCameraSource;
        private GraphicOverlay mOverlay;

        public CameraSourcePreview(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// A null source stops the running one. A camera that fails to start throws to the
        /// caller, which releases it.
        /// </summary>
        public void Start(CameraSource cameraSource, GraphicOverlay overlay)
        {
            mOverlay = overlay;
            if (cameraSource == null)
            {
                Stop();
            }
            mCameraSource = cameraSource;
            if (mCameraSource != null)
            {
                mCameraSource.Start();
                AppManager.Timber?.Log(LogSeverity.Info, "[CameraSourcePreview.Start] camera source started");
            }
        }

        public void Stop()
        {
            if (mCameraSource != null)
            {
                mCameraSource.Stop();
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }
}
