// Stand-in for Xamarin.Essentials: Platform, the Android-only members (the current activity and the
// permission-result hand-over).
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// The activity in front. Init sets it; the host sets it again whenever another activity comes to the
        /// front (the library follows this through the activity lifecycle callbacks).
        /// </summary>
        public static Activity CurrentActivity { get; set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>No permission request is ever pending (every permission is granted at once), so there is
        /// nothing to complete.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
