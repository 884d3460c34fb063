using System;
using System.IO;
using System.Threading.Tasks;
using Android.Gms.Vision;
using Android.Gms.Vision.Faces;
using Android.Graphics;
using lordaLix.RT;
using Application = Android.App.Application;

namespace lordaLix.Droid.Library
{
    /// <summary>
    /// Checks a still photo from the face scan for a face, off the UI thread, and answers with the
    /// scanner's result codes: 0 when a face is in the photo, 2 when none is found or the photo
    /// cannot be read, so the scanner takes another picture. (No reference face exists to compare
    /// against, so the mismatch code 1 is never given.)
    /// </summary>
    public static class ManualFaceClient
    {
        public static void DetectAndHandle(Stream photo, EventHandler<int> handler)
        {
            Task.Run(() =>
            {
                int response = 2;
                FaceDetector detector = null;
                try
                {
                    Bitmap bitmap = BitmapFactory.DecodeStream(photo);
                    if (bitmap != null)
                    {
                        detector = new FaceDetector.Builder(Application.Context).Build();
                        var faces = detector.Detect(new Frame.Builder().SetBitmap(bitmap).Build());
                        if (faces.Size() > 0)
                        {
                            response = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppManager.Timber?.Log(LogSeverity.Error, "[ManualFaceClient.DetectAndHandle] Exception ", ex);
                }
                finally
                {
                    detector?.Release();
                }
                handler?.Invoke("", response);
            });
        }
    }
}
