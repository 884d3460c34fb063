/*
 * Handler callback that holds a MainActivity reference and accepts every message by returning true
 * without acting on it.
 */
using Android.OS;

using Org.Json;

namespace lordaLix.Droid
{
	// Interface to capture messages from Native Functionalities
	public class MyHandlerICallback : Java.Lang.Object, Handler.ICallback
	{
		private MainActivity mainActivity;

		public MyHandlerICallback(MainActivity mainActivity)
		{
			this.mainActivity = mainActivity;
		}
		public bool HandleMessage(Message msg)
		{
			return true;
		}
	}
}
