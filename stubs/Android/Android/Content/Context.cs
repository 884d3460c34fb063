// Stand-in for Mono.Android: Android.Content.Context and ContextWrapper (the app's access to the device and OS).
using System;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
    }

    /// <summary>
    /// The abstract context. Every member is virtual so that the host (later work) can give the application
    /// context its real behaviour; ContextWrapper hands each call on to its base context.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string ConnectivityService = "connectivity";
        public const string KeyguardService = "keyguard";
        public const string LocationService = "location";
        public const string NfcService = "nfc";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string PrintService = "print";
        public const string RestrictionsService = "restrictions";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";
        public const string ShortcutService = "shortcut";
        public const string InputMethodService = "input_method";

        public virtual Context ApplicationContext => this;
        public virtual ApplicationInfo ApplicationInfo => null;
        public virtual AssetManager Assets => null;
        public virtual ContentResolver ContentResolver => null;
        public virtual PackageManager PackageManager => null;
        public virtual Resources Resources => null;
        public virtual string PackageName => null;
        public virtual Java.IO.File FilesDir => null;

        /// <summary>
        /// Only the location service gives an object here, a new LocationManager on each call;
        /// every other name gives null, while Android returns the matching system service.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == LocationService)
                return new Android.Locations.LocationManager();
            return null;
        }

        /// <summary>
        /// ServiceName knows just seven classes, so any other class gives a null name and so a null
        /// service.
        /// </summary>
        public Java.Lang.Object GetSystemService(Java.Lang.Class serviceClass) => GetSystemService(ServiceName(serviceClass));

        /// <summary>The service name of a service class, as Context.getSystemServiceName does.</summary>
        protected static string ServiceName(Java.Lang.Class serviceClass)
        {
            Type t = serviceClass?.Type;
            if (t == typeof(Android.Content.PM.ShortcutManager)) return ShortcutService;
            if (t == typeof(Android.App.NotificationManager)) return NotificationService;
            if (t == typeof(Android.Locations.LocationManager)) return LocationService;
            if (t == typeof(Android.Net.ConnectivityManager)) return ConnectivityService;
            if (t == typeof(Android.App.KeyguardManager)) return KeyguardService;
            if (t == typeof(Android.Print.PrintManager)) return PrintService;
            if (t == typeof(Android.OS.PowerManager)) return PowerService;
            return null;
        }

        /// <summary>Hands the intent to the host's Instrumentation, which starts the activity it names.</summary>
        public virtual void StartActivity(Intent intent) => Android.App.Instrumentation.Current?.ExecStartActivity(this, intent, -1);

        public virtual ComponentName StartService(Intent service) => null;

        /// <summary>
        /// The empty body delivers nothing, and RegisterReceiver gives null, so receivers
        /// registered through this context never get broadcasts.
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => null;

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
        }

        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration) => null;

        public virtual Java.IO.File GetDir(string name, FileCreationMode mode) => null;

        public virtual Java.IO.File GetExternalFilesDir(string type) => null;

        /// <summary>
        /// The mode is ignored here, and the store is the shared in-memory one for that name.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => MemorySharedPreferences.Get(name);

        /// <summary>
        /// Always Denied here, unlike Android, which reports whether the permission was actually
        /// granted.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Denied;

        public string GetString(int resId) => Resources?.GetString(resId);
    }

    /// <summary>A context that hands every call on to its base context.</summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        public Context BaseContext { get; private set; }

        protected internal virtual void AttachBaseContext(Context @base)
        {
            // Android throws IllegalStateException here; this stub throws
            // InvalidOperationException with the same message.
            if (BaseContext != null)
                throw new InvalidOperationException("Base context already set");
            BaseContext = @base;
        }

        public override Context ApplicationContext => BaseContext?.ApplicationContext ?? this;
        public override ApplicationInfo ApplicationInfo => BaseContext?.ApplicationInfo;
        public override AssetManager Assets => BaseContext?.Assets;
        public override ContentResolver ContentResolver => BaseContext?.ContentResolver;
        public override PackageManager PackageManager => BaseContext?.PackageManager;
        public override Resources Resources => BaseContext?.Resources;
        public override string PackageName => BaseContext?.PackageName;
        public override Java.IO.File FilesDir => BaseContext?.FilesDir;

        public override Java.Lang.Object GetSystemService(string name) => BaseContext != null ? BaseContext.GetSystemService(name) : base.GetSystemService(name);

        public override void StartActivity(Intent intent)
        {
            if (BaseContext != null)
                BaseContext.StartActivity(intent);
            else
                base.StartActivity(intent);
        }

        public override ComponentName StartService(Intent service) => BaseContext?.StartService(service);

        public override void SendBroadcast(Intent intent) => BaseContext?.SendBroadcast(intent);

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => BaseContext?.RegisterReceiver(receiver, filter);

        public override void UnregisterReceiver(BroadcastReceiver receiver) => BaseContext?.UnregisterReceiver(receiver);

        public override Context CreateConfigurationContext(Configuration overrideConfiguration) => BaseContext?.CreateConfigurationContext(overrideConfiguration);

        public override Java.IO.File GetDir(string name, FileCreationMode mode) => BaseContext?.GetDir(name, mode);

        public override Java.IO.File GetExternalFilesDir(string type) => BaseContext?.GetExternalFilesDir(type);

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => BaseContext != null ? BaseContext.GetSharedPreferences(name, mode) : base.GetSharedPreferences(name, mode);

        public override Permission CheckSelfPermission(string permission) => BaseContext != null ? BaseContext.CheckSelfPermission(permission) : base.CheckSelfPermission(permission);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        /// <summary>
        /// ClassName stays null with this constructor, unlike Android, which takes the class name
        /// from the class.
        /// </summary>
        public ComponentName(Context context, Type type)
        {
            PackageName = context?.PackageName;
            Type = type;
        }

        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public Type Type { get; }
        public string ClassName { get; }
    }
}
