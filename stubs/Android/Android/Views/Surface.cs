// Stand-in for Mono.Android: Android.Views surfaces (SurfaceView, ISurfaceHolder) and Android.Util.IAttributeSet.
using Android.Content;

namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}

namespace Android.Views
{
    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, [Android.Runtime.GeneratedEnum] Android.Graphics.Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public class SurfaceView : View
    {
        public SurfaceView(Context context)
            : base(context)
        {
            Holder = new SurfaceHolder();
        }

        public ISurfaceHolder Holder { get; }

        /// <summary>
        /// Callbacks are only stored and never called, unlike Android, which calls them as the
        /// surface is created, changed and destroyed.
        /// </summary>
        sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            readonly System.Collections.Generic.List<ISurfaceHolderCallback> callbacks = new System.Collections.Generic.List<ISurfaceHolderCallback>();

            public void AddCallback(ISurfaceHolderCallback callback) => callbacks.Add(callback);
        }
    }
}

namespace Android.Graphics
{
    public enum Format
    {
        Rgba8888 = 1,
        Unknown = 0,
    }
}
