// Stand-in for Mono.Android: Android.App.Application (the application context) and Service.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Context context;

        public Application()
        {
        }

        /// <summary>The application context. The host sets it once it has built the app's context.</summary>
        public static Context Context
        {
            // Unset, this gives a new Application with no base context, not the running app's
            // context as on Android.
            get => context ??= new Application();
            set => context = value;
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        RedeliverIntent = 3,
        Sticky = 1,
        StickyCompatibility = 0,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        [return: Android.Runtime.GeneratedEnum]
        public virtual StartCommandResult OnStartCommand(Intent intent, [Android.Runtime.GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public virtual void OnDestroy()
        {
        }

        public bool IsStopped { get; private set; }

        /// <summary>
        /// Only sets IsStopped; Android also destroys the service.
        /// </summary>
        public void StopSelf() => IsStopped = true;
    }
}
