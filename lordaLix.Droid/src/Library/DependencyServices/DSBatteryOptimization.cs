/*
 * Checks and requests Android's battery-optimization exemption for this app on API 23 and later,
 * exposed to shared code through the Xamarin.Forms dependency service registered below.
 * IsIgnoringBatteryOptimizations only reads the PowerManager flag. BatteryOptimization_Settings
 * reads the same flag on a background thread and, when the app is not yet exempt, opens a system
 * screen. Both methods use the application context rather than an activity, and both log through
 * AppManager.Timber.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DependencyServices.DSBatteryOptimization))]
namespace lordaLix.Droid.Library.DependencyServices
{
    public class DSBatteryOptimization : IBatteryOptimization
    {
        public int count = 0;

        private Dictionary<string, string> openWith = new Dictionary<string, string>();

        private Intent[] CONF_POWERMANAGER_INTENTS = new Intent[0];

        public static string status = "";

        /// <summary>
        /// Returns false on SDKs below 23 without querying, because the exemption check exists only
        /// from API 23. Any failure is logged at error level and rethrown to the caller.
        /// </summary>
        public bool IsIgnoringBatteryOptimizations()
        {
            bool status = false;

            try
            {
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    status = ((PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService)).IsIgnoringBatteryOptimizations(Android.App.Application.Context.PackageName);
                    lordaLix.RT.AppManager.Timber.Log(LogSeverity.debug, " IsIgnoringBatteryOptimizations = " + status);
                }
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.error, " IsIgnoringBatteryOptimizations = " + ex.Message);
                throw ex;
            }

            return status;
        }

        /// <summary>
        /// All work runs inside Task.Run, so the awaiting caller resumes once StartActivity has
        /// been called, not when the user leaves the screen. An app that is already exempt only
        /// gets a debug log.
        /// </summary>
        public async Task BatteryOptimization_Settings()
        {

            Intent[] POWERMANAGER_INTENTS = null;
            Intent intent = new Intent();

            await Task.Run(() =>
            {
                try
                {
                    if ((int)Build.VERSION.SdkInt >= 23)
                    {
                        if (!((PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService)).IsIgnoringBatteryOptimizations(Android.App.Application.Context.PackageName))
                        {
                            lordaLix.RT.AppManager.Timber?.Log(LogSeverity.debug, "BatteryOptimizations permission page shown to UNIFY User");
                            if (POWERMANAGER_INTENTS != null)
                            {
                                foreach (Intent i in POWERMANAGER_INTENTS)
                                {
                                    // Only the first intent that the package manager can resolve
                                    // to a default activity is turned into the exemption request
                                    // and launched. The break stops any further launches.
                                    if ((Application.Context.PackageManager.ResolveActivity(i, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly)) != null)
                                    {
                                        i.SetAction("android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
                                        i.PutExtra("package_name", Android.App.Application.Context.PackageName);
                                        i.AddFlags(ActivityFlags.NewTask);
                                        lordaLix.RT.AppManager.Timber?.LogStringWithSnackBar(" Go To Battery Option & Select No Restrictions To Make Geo Features Work Properly!!");
                                        Android.App.Application.Context.StartActivity(i);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // The package: URI makes the system dialog ask about this app
                                // specifically. NewTask is required because the context is the
                                // application, not an activity.
                                intent.SetAction("android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
                                intent.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                                intent.AddFlags(ActivityFlags.NewTask);
                                Android.App.Application.Context.StartActivity(intent);
                            }
                        }
                        else
                        {
                            lordaLix.RT.AppManager.Timber?.Log(LogSeverity.debug, "BatteryOptimizations permission is already given for UNIFY");
                        }
                    }
                }
                catch (ActivityNotFoundException)
                {
                    // When no activity handles the exemption request, this falls back to the
                    // general battery saver settings screen.
                    Android.App.Application.Context.StartActivity(new Intent("android.settings.BATTERY_SAVER_SETTINGS").AddFlags(ActivityFlags.NewTask));
                }
                catch (Exception ex)
                {
                    string er = string.Format("Exception Occured Battery Optimization  \n Message :: {0} \n InnerException :: {1} \n Source :: {2}  \n StackTrace :: {3}", ex.Message, ex.InnerException, ex.Source, ex.StackTrace);
                    lordaLix.RT.AppManager.Timber?.Log(LogSeverity.debug, er);
                    // The details go only to the log, and the awaiting caller receives this
                    // generic exception instead.
                    throw new Exception("BatteryOptimization Error!");
                }
                finally
                {
                    POWERMANAGER_INTENTS = null;
                    // This runs on every call, including when the app is already exempt or an
                    // exception is propagating, so the snackbar hint always appears.
                    lordaLix.RT.AppManager.Timber?.LogStringWithSnackBar(" Go To Battery Option & Select No Restrictions Manually For Geo Features Work Properly!!");
                }
            });
        }
    }
}
