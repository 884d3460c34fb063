// Stand-in for Plugin.CurrentActivity: CrossCurrentActivity and ICurrentActivity (the activity in the foreground).
using System;
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Android.Content.Context AppContext { get; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        static readonly Lazy<ICurrentActivity> implementation = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => implementation.Value;

        /// <summary>Holds the activity the host (or Init) reports as being in the foreground.</summary>
        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            WeakReference<Activity> activity;

            public Activity Activity
            {
                get => activity != null && activity.TryGetTarget(out Activity a) ? a : null;
                set => activity = value == null ? null : new WeakReference<Activity>(value);
            }

            public Android.Content.Context AppContext => Application.Context;

            /// <summary>From here on the activity in front is followed: each activity that resumes becomes the current one.</summary>
            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
                Android.App.Activity.Resumed -= OnResumed;
                Android.App.Activity.Resumed += OnResumed;
            }

            void OnResumed(object sender, EventArgs e) => Activity = (Activity)sender;
        }
    }
}
