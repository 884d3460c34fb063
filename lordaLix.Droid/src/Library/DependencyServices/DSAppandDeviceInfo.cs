/*
 * Builds a multi-line diagnostic text from the app package version, AppManager.SenchaVersion,
 * device name, model, build string and OS version from Xamarin.Essentials, a network status from
 * the INetworkConnection dependency service, and the installed WebView package version. The
 * assembly attribute registers it with the Xamarin.Forms DependencyService as the IAppDeviceInfo
 * implementation. Any exception while gathering the values returns an empty string rather than
 * partial text.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Webkit;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DependencyServices.DSAppandDeviceInfo))]
namespace lordaLix.Droid.Library.DependencyServices
{
    public class DSAppandDeviceInfo : IAppDeviceInfo
    {
        /// <summary>
        /// Static, so every instance and caller sees the status written by the most recent
        /// AppDeviceInfo call.
        /// </summary>
        public static string status = "";
        public DSAppandDeviceInfo() { }

        /// <summary>
        /// Provide Web View, Device and Build details
        /// </summary>
        public string AppDeviceInfo()
        {
            try
            {
                PackageInfo pInfo = Android.App.Application
                    .Context
                    .PackageManager
                    .GetPackageInfo(Android.App.Application.Context.PackageName, 0);

                string version = Android.Webkit.WebView.CurrentWebViewPackage.VersionName;

                // An exception from the lookup or the connectivity check is caught below and
                // empties the whole result.
                var networkConnection = DependencyService.Get<INetworkConnection>();
                var canConnect = networkConnection.CheckConnectivity();

                if (canConnect)
                {
                    status = "Connected";
                }
                else
                {
                    status = "Not Connected";
                }
                // Each entry is a "Key ::value" line, e.g. "Network_Status ::Connected".
                return "Unify_Droid_App_Version ::" + pInfo.VersionName +
                    "\nUnify_Droid_Sencha_App_Version ::" + AppManager.SenchaVersion +
                    "\nDevice_Name ::" + DeviceInfo.Name +
                    "\nDevice_Model ::" + DeviceInfo.Model +
                    "\nDevice_App_Build ::" + AppInfo.BuildString +
                    "\nDevice_Version ::" + DeviceInfo.Version?.ToString() +
                    "\nNetwork_Status ::" + status +
                    "\nWebView_Version ::" + version;
            }
            catch (Exception) { return string.Empty; }
        }
    }
}
