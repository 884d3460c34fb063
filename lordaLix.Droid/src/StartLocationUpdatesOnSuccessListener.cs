/*
 * Success listener for location updates that holds its MainActivity and does nothing on success.
 */
using Android.Gms.Tasks;

namespace lordaLix.Droid
{
	public class StartLocationUpdatesOnSuccessListener : Java.Lang.Object, IOnSuccessListener
	{
		public MainActivity Activity
		{
			get; set;
		}

		public void OnSuccess(Java.Lang.Object result)
		{
		}
	}
}
