/*
 * Failure listener for a location-settings request. When the ApiException reports
 * ResolutionRequired, it starts the settings resolution through the activity with
 * RequestCheckSettings as the request code. Other status codes are ignored.
 */
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Tasks;

namespace lordaLix.Droid
{
	public class StartLocationUpdatesOnFailureListener : Java.Lang.Object, IOnFailureListener
	{
		public MainActivity Activity
		{
			get; set;
		}

		public void OnFailure(Java.Lang.Exception e)
		{
			int statusCode = ((ApiException)e).StatusCode;
			switch (statusCode)
			{
				case CommonStatusCodes.ResolutionRequired:
					try
					{
						((ResolvableApiException)e).StartResolutionForResult(Activity, Activity.RequestCheckSettings);
					}
					catch (IntentSender.SendIntentException d)
					{
					}
					break;
			}
		}
	}
}
