/*
 * Provides the Android implementation of IFCMHelper, registered with the Xamarin.Forms
 * DependencyService by the assembly attribute. FCMInit turns on Firebase Messaging
 * auto-initialisation, and RemoveNotification cancels shown notifications by id; both log and
 * swallow their exceptions.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Firebase.Messaging;
using lordaLix.RT;
using lordaLix.RT.Library.Notification;
using lordaLix.RT.Library;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.DSFCMHelper))]
namespace lordaLix.Droid
{
    public class DSFCMHelper : IFCMHelper
    {

        Ntfcn_Action_Dtls dtls_VM = new lordaLix.RT.Library.Notification.Ntfcn_Action_Dtls();

        public Task FCMInit()
        {
            try
            {
                FirebaseMessaging.Instance.AutoInitEnabled = true;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSFCMHelper.FCMInit] Exception :", ex);
            }
            return Task.CompletedTask;
        }
        public void RemoveNotification(string MessageNo)
        {
            try
            {
                // MessageNo is a bracketed, comma-separated id list: "[3,7]" is trimmed to "3,7"
                // and parsed to 3 and 7. Every id is parsed before any notification is cancelled,
                // so one bad entry throws, is logged, and cancels none.
                int[] messageNumber = Array.ConvertAll(MessageNo.Trim('[', ']').Split(","), int.Parse);
                var nmgr = (NotificationManager)Platform.CurrentActivity.GetSystemService(Context.NotificationService);
                foreach (int msgNo in messageNumber)
                {
                    nmgr.Cancel(msgNo);
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSActivityHelper.RemoveNotifciation] Exception ", ex);
            }
        }
    }
}
