/*
 * Deletes all WebView cookies, using the CookieManager calls suited to the running Android
 * version.
 */
using Android.Webkit;
using lordaLix.RT;
using Xamarin.Essentials;

namespace lordaLix.Droid.Library.Utils
{
    public class CookiesHelper
	{
		public static void ClearCookies()
		{
			// From API 22 (LollipopMr1) on, Flush writes the removal to persistent storage.
			if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.LollipopMr1)
			{
				AppManager.Timber.Log(LogSeverity.Info, "[VWWebKitViewRenderer][onClearCookiesRequested]: " + "Using clearCookies code for API >= " + Android.OS.BuildVersionCodes.LollipopMr1);
				CookieManager.Instance.RemoveAllCookie();
				CookieManager.Instance.Flush();
			}
			else
			{
				AppManager.Timber.Log(LogSeverity.Info, "[VWWebKitViewRenderer][onClearCookiesRequested]: " + "Using clearCookies code for API > " + Android.OS.BuildVersionCodes.LollipopMr1);
				// Older versions go through CookieSyncManager: sync is started before the removal,
				// and Sync afterwards pushes the changes to storage.
				CookieSyncManager cookieSyncMngr = CookieSyncManager.CreateInstance(Platform.CurrentActivity);
				cookieSyncMngr.StartSync();
				CookieManager cookieManager = CookieManager.Instance;
				cookieManager.RemoveAllCookie();
				cookieManager.RemoveSessionCookie();
				cookieSyncMngr.StopSync();
				cookieSyncMngr.Sync();
			}
		}
	}
}
