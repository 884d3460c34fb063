/*
 * Wraps the Android KeyguardManager to report whether the device has a secure lock and to launch
 * the system credential prompt.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Java.Security;
using lordaLix.RT;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSKeygaurdManager))]
namespace lordaLix.Droid.Library
{
    public class DSKeygaurdManager:IKeygaurdManager
    {
        KeyguardManager PasscodeManager;
        public DSKeygaurdManager()
        {
            // The manager is fetched from the current activity, so this type must be constructed
            // while an activity exists; Init can be called again to refetch it.
            Init();
        }
        public void Init()
        {
            PasscodeManager = (KeyguardManager)Xamarin.Essentials.Platform.CurrentActivity.GetSystemService(Android.Content.Context.KeyguardService);
        }
        public Task ShowPasscode()
        {
            try
            {
                // The prompt is shown only on API 23 and above; the returned Task completes at
                // once, and the outcome arrives in the current activity's result handler under
                // AppConstants.SYS_INTENT_PASCODE_REQ_CODE.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    Intent intent = PasscodeManager.CreateConfirmDeviceCredentialIntent("Enter Passcode", "Type Passcode To Launch Unify App");
                    if (intent != null)
                    {
                        Platform.CurrentActivity.StartActivityForResult(intent, AppConstants.SYS_INTENT_PASCODE_REQ_CODE);
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, "[DSKeygaurdManager][ShowPasscode] Exception : " + ex.Message);
            }
            return Task.CompletedTask;
        }

        public bool IsDeviceSecured()
        {
            try
            {
               return PasscodeManager.IsDeviceSecure;
            }
            catch (Exception ex)
            {
                // Any failure is logged and read as an unsecured device.
                AppManager.Timber.Log(LogSeverity.Info, "[DSKeygaurdManager][IsDeviceSecured] Exception : " + ex.Message);
            }
            return false;

        }
      

    }
}
