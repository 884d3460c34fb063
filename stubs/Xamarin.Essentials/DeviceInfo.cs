// Stand-in for Xamarin.Essentials: DeviceInfo, AppInfo and VersionTracking, read from the Android stand-in
// (Build, the package manager) as the library reads them from Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string devicePlatform;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        DevicePlatform(string devicePlatform) => this.devicePlatform = devicePlatform;

        public bool Equals(DevicePlatform other) => string.Equals(devicePlatform, other.devicePlatform, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();
        public override string ToString() => devicePlatform ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Model => global::Android.OS.Build.Model;

        public static string Name => global::Android.OS.Build.Model;

        /// <summary>The Android release ("11" reads as 11.0), or null when it is not a version number.</summary>
        public static Version Version
        {
            get
            {
                string release = global::Android.OS.Build.VERSION.Release;
                if (string.IsNullOrEmpty(release))
                    return null;
                if (!release.Contains('.'))
                    release += ".0";
                return System.Version.TryParse(release, out Version v) ? v : null;
            }
        }
    }

    public static class AppInfo
    {
        /// <summary>The app's package info from the stand-in's package manager, or null when it has none.</summary>
        static PackageInfo Package
        {
            get
            {
                global::Android.Content.Context context = global::Android.App.Application.Context;
                PackageManager pm = context?.PackageManager;
                return pm?.GetPackageInfo(context.PackageName, (PackageInfoFlags)0);
            }
        }

        public static string VersionString => Package?.VersionName;

        /// <summary>The version code; the Android stand-in's PackageInfo carries none, so there is none to report.</summary>
        public static string BuildString => null;
    }

    /// <summary>The versions the app has run as, kept in Preferences; the current one is added on first use.</summary>
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        static readonly object gate = new object();
        static List<string> versions;

        public static string CurrentVersion => AppInfo.VersionString;

        public static IEnumerable<string> VersionHistory
        {
            get
            {
                lock (gate)
                {
                    if (versions == null)
                    {
                        string stored = Preferences.Get(VersionsKey, null);
                        versions = string.IsNullOrEmpty(stored) ? new List<string>() : stored.Split('|').ToList();
                        string current = CurrentVersion;
                        if (!string.IsNullOrEmpty(current) && !versions.Contains(current))
                        {
                            versions.Add(current);
                            Preferences.Set(VersionsKey, string.Join("|", versions));
                        }
                    }
                    return versions.ToArray();
                }
            }
        }
    }
}
