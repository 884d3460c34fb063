// Stand-in for Mono.Android: Android.Content.PM (package manager, permissions, manifest enums, shortcuts).
using System;
using System.Collections.Generic;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 16,
        KeyboardHidden = 32,
        Locale = 4,
        Orientation = 128,
        ScreenLayout = 256,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        UiMode = 512,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleInstance = 3,
        SingleTask = 2,
        SingleTop = 1,
    }

    public enum ScreenOrientation
    {
        Behind = 3,
        FullSensor = 10,
        Landscape = 0,
        Locked = 14,
        Nosensor = 5,
        Portrait = 1,
        Sensor = 4,
        Unspecified = -1,
        User = 2,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MatchDefaultOnly = 65536,
        MetaData = 128,
        Signatures = 64,
    }

    public class PackageItemInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
    }

    public class ApplicationInfo : PackageItemInfo
    {
        public string DataDir { get; set; }
        public string SourceDir { get; set; }
    }

    public class ActivityInfo : PackageItemInfo
    {
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] signature;

        public Signature(byte[] signature)
        {
            this.signature = signature;
        }

        public byte[] ToByteArray() => (byte[])signature.Clone();
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public Signature[] Signatures { get; set; }
        public ActivityInfo[] Activities { get; set; }
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        public abstract PackageInfo GetPackageInfo(string packageName, [Android.Runtime.GeneratedEnum] PackageInfoFlags flags);

        public virtual PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);

        public abstract ResolveInfo ResolveActivity(Intent intent, [Android.Runtime.GeneratedEnum] PackageInfoFlags flags);

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException()
            {
            }

            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }

    public class ShortcutInfo : Java.Lang.Object
    {
        ShortcutInfo()
        {
        }

        public string Id { get; private set; }
        public string ShortLabel { get; private set; }
        public string LongLabel { get; private set; }
        public Intent Intent { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly ShortcutInfo info = new ShortcutInfo();

            /// <summary>
            /// The context is ignored, and an empty or null id is not checked, unlike Android,
            /// which rejects an empty id.
            /// </summary>
            public Builder(Context context, string id)
            {
                info.Id = id;
            }

            public Builder SetShortLabel(string shortLabel) { info.ShortLabel = shortLabel; return this; }
            public Builder SetLongLabel(string longLabel) { info.LongLabel = longLabel; return this; }
            public Builder SetIntent(Intent intent) { info.Intent = intent; return this; }
            /// <summary>
            /// Build hands out the same instance on every call, so setter calls after Build change
            /// shortcuts already built; Android builds a new object each time.
            /// </summary>
            public ShortcutInfo Build() => info;
        }
    }

    /// <summary>Keeps the app's dynamic shortcuts.</summary>
    public class ShortcutManager : Java.Lang.Object
    {
        readonly List<ShortcutInfo> dynamicShortcuts = new List<ShortcutInfo>();

        public IList<ShortcutInfo> DynamicShortcuts => dynamicShortcuts.AsReadOnly();

        /// <summary>The set changed (the launcher keeps it while the app is not running).</summary>
        public event EventHandler Changed;

        /// <summary>
        /// Always true here; Android returns false when the call is rate-limited.
        /// </summary>
        public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
        {
            dynamicShortcuts.Clear();
            dynamicShortcuts.AddRange(shortcutInfoList);
            Changed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void RemoveAllDynamicShortcuts()
        {
            dynamicShortcuts.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
