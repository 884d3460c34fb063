// Stand-in for Xamarin.Forms.Platform.Android: Xamarin.Forms.Forms (Init), ExportRendererAttribute, FormsAppCompatActivity.
using System;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    /// <summary>Starts Xamarin.Forms on Android: sets up the headless platform (Platform.Init) for the activity.</summary>
    public static class Forms
    {
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>Raised once Init has run.</summary>
        public static event EventHandler<Context> Initialized;

        public static void Init(Context activity, Bundle bundle)
        {
#pragma warning disable CS0618
            Context = activity;
#pragma warning restore CS0618
            Xamarin.Forms.Platform.Android.Platform.Init(activity);
            IsInitialized = true;
            Initialized?.Invoke(null, activity);
        }
    }

    /// <summary>Names the renderer that draws a Xamarin.Forms element on Android.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
            ElementType = handler;
            RendererType = target;
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals)
            : base(handler, target, supportedVisuals)
        {
            ElementType = handler;
            RendererType = target;
        }

        // As in Xamarin.Forms, "handler" names the element type and "target" its renderer.
        internal Type ElementType { get; }
        internal Type RendererType { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The activity that hosts a Xamarin.Forms application. As on Android, the application starts (OnStart) with
    /// the activity's first OnStart, and its main page appears once the activity has resumed and the page's renderers are
    /// attached to the window (the first layout pass, posted after OnResume).</summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        Xamarin.Forms.Application application;
        bool started, shown;

        /// <summary>Raised when LoadApplication is called (the host shows the application's main page).</summary>
        public static event EventHandler<Xamarin.Forms.Application> ApplicationLoaded;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Platform.Start(application);
            ApplicationLoaded?.Invoke(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && !shown)
            {
                shown = true;
                var shownApplication = application;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Platform.Show(shownApplication));
            }
        }

        /// <summary>The window's views get a key first: the open side menu's drawer takes the back key (Platform).</summary>
        public override bool DispatchKeyEvent(global::Android.Views.KeyEvent e)
            => (application != null && Platform.DrawerTakesKey(application, e)) || base.DispatchKeyEvent(e);

        /// <summary>The back key goes to the page in front first; unhandled, the activity handles it (finishes).</summary>
        public override void OnBackPressed()
        {
            if (application != null && Platform.SendBackButtonPressed(application))
                return;
            base.OnBackPressed();
        }
    }
}
