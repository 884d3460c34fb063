// Stand-in for Mono.Android: Android.Provider (settings, calendar and media-store contracts).
using Android.Content;

namespace Android.Provider
{
    public class Settings : Java.Lang.Object
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ActionSettings = "android.settings.SETTINGS";

        public class Global : Java.Lang.Object
        {
            public const string AutoTime = "auto_time";

            /// <summary>The device's global settings (the host fills them).</summary>
            public static System.Collections.Generic.IDictionary<string, string> Values { get; } = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

            /// <summary>Reads a global setting; a missing or non-integer one throws as on Android.</summary>
            public static int GetInt(ContentResolver cr, string name)
                => Values.TryGetValue(name, out string v) && int.TryParse(v, out int i) ? i : throw new SettingNotFoundException(name);
        }

        public class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's secure settings (the host fills them).</summary>
            public static System.Collections.Generic.IDictionary<string, string> Values { get; } = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

            /// <summary>
            /// The resolver argument is ignored and the value comes only from the Values
            /// dictionary, unlike Android, which reads the setting through the given
            /// ContentResolver.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => Values.TryGetValue(name, out string v) ? v : null;
        }

        public class SettingNotFoundException : Android.Util.AndroidException
        {
            public SettingNotFoundException(string msg)
                : base(msg)
            {
            }
        }
    }

    public sealed class CalendarContract : Java.Lang.Object
    {
        public static class Calendars
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/calendars");
        }

        public static class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");
        }
    }

    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class MediaColumns
        {
            public const string Data = "_data";
            public const string DisplayName = "_display_name";
            public const string MimeType = "mime_type";
            public const string Size = "_size";
        }
    }
}
