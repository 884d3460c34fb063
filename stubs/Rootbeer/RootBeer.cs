// Stand-in for the RootBeer binding: Com.Scottyab.Rootbeer.RootBeer (root detection on the device it runs on).
using Android.Content;

namespace Com.Scottyab.Rootbeer
{
    /// <summary>
    /// Looks for signs of root on the device: a test-keys build, an su or magisk binary in the usual folders, or a
    /// root-management app installed.
    /// </summary>
    public class RootBeer : Java.Lang.Object
    {
        static readonly string[] binaryPaths =
        {
            "/data/local/", "/data/local/bin/", "/data/local/xbin/", "/sbin/", "/su/bin/", "/system/bin/",
            "/system/bin/.ext/", "/system/bin/failsafe/", "/system/sd/xbin/", "/system/usr/we-need-root/",
            "/system/xbin/", "/cache/", "/data/", "/dev/",
        };

        static readonly string[] rootManagementApps =
        {
            "com.noshufou.android.su", "com.noshufou.android.su.elite", "eu.chainfire.supersu",
            "com.koushikdutta.superuser", "com.thirdparty.superuser", "com.yellowes.su", "com.topjohnwu.magisk",
        };

        readonly Context context;

        public RootBeer(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// This stub decides root from only four checks (test-keys tags, an su or magisk file in
        /// the listed folders, the listed apps), unlike RootBeer's isRooted, which also checks
        /// dangerous apps, system properties, read-write paths and native detection.
        /// </summary>
        public bool IsRooted => DetectTestKeys() || CheckForBinary("su") || CheckForBinary("magisk") || DetectRootManagementApps();

        public bool DetectTestKeys()
        {
            string tags = Android.OS.Build.Tags;
            return tags != null && tags.Contains("test-keys");
        }

        public bool CheckForBinary(string filename)
        {
            foreach (string path in binaryPaths)
                if (new Java.IO.File(path + filename).Exists())
                    return true;
            return false;
        }

        public bool DetectRootManagementApps()
        {
            var pm = context?.PackageManager;
            if (pm == null)
                return false;
            foreach (string package in rootManagementApps)
            {
                try
                {
                    if (pm.GetPackageInfo(package, 0) != null)
                        return true;
                }
                catch (Android.Content.PM.PackageManager.NameNotFoundException)
                {
                }
            }
            return false;
        }
    }
}
