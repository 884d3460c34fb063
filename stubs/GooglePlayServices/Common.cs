// Stand-in for Xamarin.GooglePlayServices.Basement: Android.Gms.Common (availability) and Android.Gms.Common.Apis (API exceptions).
using Android.App;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
    }

    /// <summary>Play Services availability: the stand-in's own services are present.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always reports success without looking at the device, unlike Play services.
        /// </summary>
        public virtual int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;

        public virtual bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired || errorCode == ConnectionResult.ServiceDisabled;

        public virtual string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success: return "SUCCESS";
                case ConnectionResult.ServiceMissing: return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired: return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled: return "SERVICE_DISABLED";
                default: return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public class CommonStatusCodes : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ResolutionRequired = 6;
        public const int Error = 13;
    }

    public class ApiException : Java.Lang.Exception
    {
        public ApiException(int statusCode, string message)
            : base(statusCode + ": " + message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    /// <summary>An API failure the user can resolve; the resolution is an activity started for a result.</summary>
    public class ResolvableApiException : ApiException
    {
        public ResolvableApiException(string message, Android.Content.Intent resolution)
            : base(CommonStatusCodes.ResolutionRequired, message)
        {
            Resolution = resolution;
        }

        public Android.Content.Intent Resolution { get; }

        /// <summary>
        /// Starts the plain intent, whereas Play services' resolution is a PendingIntent started
        /// through startIntentSenderForResult.
        /// </summary>
        public virtual void StartResolutionForResult(Activity activity, int requestCode) => activity.StartActivityForResult(Resolution, requestCode);
    }
}
