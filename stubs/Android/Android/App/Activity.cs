// Stand-in for Mono.Android: Android.App.Activity, Result and Instrumentation (the activity lifecycle).
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    /// <summary>
    /// An activity. The lifecycle callbacks have the binding's signatures; they are "protected internal" here so
    /// that Instrumentation (the host's driver, as on Android) can call them, while app code overrides them as protected.
    /// </summary>
    public class Activity : ContextThemeWrapper
    {
        Intent intent;
        FragmentManager fragmentManager;
        Window window;

        public Activity()
        {
        }

        /// <summary>Gives the activity its base context and its starting intent (Activity.attach on Android).</summary>
        internal void Attach(Context context, Intent startIntent)
        {
            AttachBaseContext(context);
            intent = startIntent;
        }

        public virtual Intent Intent
        {
            get => intent;
            set => intent = value;
        }

        public Application Application => ApplicationContext as Application;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; internal set; }
        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public Result ResultCode { get; private set; } = Result.Canceled;
        public Intent ResultData { get; private set; }

        public virtual FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);
        public virtual Window Window => window ??= new Window(this);
        public virtual IWindowManager WindowManager => GetSystemService(WindowService) as IWindowManager;
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public const string WindowService = "window";

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        /// <summary>Raised as each activity resumes (what Application.ActivityLifecycleCallbacks report).</summary>
        public static event EventHandler Resumed;

        protected internal virtual void OnResume()
        {
            Resumed?.Invoke(this, EventArgs.Empty);
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnNewIntent(Intent intent)
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>A key event (the device's keys): the back key's release that no view in the window took is
        /// OnBackPressed, as Activity.onKeyUp does.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up)
                OnBackPressed();
            return e.KeyCode == Keycode.Back;
        }

        public virtual void OnUserInteraction()
        {
        }

        /// <summary>The title of the activity's window (what its screen shows at the top).</summary>
        public string Title { get; set; }

        public virtual View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Instrumentation.Current?.ExecStartActivity(this, intent, requestCode);

        public override void StartActivity(Intent intent) => Instrumentation.Current?.ExecStartActivity(this, intent, -1);

        public void SetResult([Android.Runtime.GeneratedEnum] Result resultCode)
        {
            ResultCode = resultCode;
            ResultData = null;
        }

        public void SetResult([Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>Marks the activity finishing; the host (Instrumentation) runs the rest of its lifecycle.</summary>
        public virtual void Finish()
        {
            IsFinishing = true;
            Instrumentation.Current?.OnFinish(this);
        }

        public virtual bool MoveTaskToBack(bool nonRoot) => Instrumentation.Current != null && Instrumentation.Current.MoveTaskToBack(this, nonRoot);

        public void RequestPermissions(string[] permissions, int requestCode) => Instrumentation.Current?.RequestPermissions(this, permissions, requestCode);
    }

    /// <summary>
    /// Drives activities, as android.app.Instrumentation does: it creates them, attaches them to a context and calls their
    /// lifecycle callbacks. The host sets Current to a subclass that keeps the activity stack.
    /// </summary>
    public class Instrumentation : Java.Lang.Object
    {
        public static Instrumentation Current { get; set; }

        public virtual Activity NewActivity(Type type, Context context, Intent intent)
        {
            var activity = (Activity)System.Activator.CreateInstance(type);
            activity.Attach(context, intent);
            return activity;
        }

        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);
        public virtual void CallActivityOnStart(Activity activity) => activity.OnStart();
        public virtual void CallActivityOnRestart(Activity activity) => activity.OnRestart();
        public virtual void CallActivityOnResume(Activity activity) => activity.OnResume();
        public virtual void CallActivityOnPause(Activity activity) => activity.OnPause();
        public virtual void CallActivityOnStop(Activity activity) => activity.OnStop();
        public virtual void CallActivityOnDestroy(Activity activity) { activity.OnDestroy(); activity.IsDestroyed = true; }
        public virtual void CallActivityOnNewIntent(Activity activity, Intent intent) { activity.Intent = intent; activity.OnNewIntent(intent); }
        public virtual void CallActivityOnActivityResult(Activity activity, int requestCode, Result resultCode, Intent data) => activity.OnActivityResult(requestCode, resultCode, data);

        public virtual void CallApplicationOnCreate(Application app) => app.OnCreate();

        public virtual void CallServiceOnCreate(Service service) => service.OnCreate();
        public virtual void CallServiceOnDestroy(Service service) => service.OnDestroy();

        /// <summary>Attaches a context to a service or application built by the host.</summary>
        public virtual void Attach(ContextWrapper wrapper, Context context) => wrapper.AttachBaseContext(context);

        /// <summary>Called when an activity finishes; the host pauses, stops and destroys it.</summary>
        public virtual void OnFinish(Activity activity)
        {
        }

        /// <summary>Starts the activity or service the intent names (requestCode -1: no result wanted).</summary>
        public virtual void ExecStartActivity(Context who, Intent intent, int requestCode)
        {
        }

        public virtual bool MoveTaskToBack(Activity activity, bool nonRoot) => false;

        public virtual void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
        }
    }
}
