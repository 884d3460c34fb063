using System;
using Android.Content;

namespace lordaLix.Droid
{
    /// <summary>
    /// Alarm Receiver is being used to start google FCM service.
    /// FCM push are not received always when App is completely closed/force closed.
    /// (Specific to Android M and above devices & OS optimizations)
    /// So using alarm manager to call FCM service intentimhility in all cases when App is in background.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class AlarmReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Starts the push service directly with a "StartedBy" extra of "Alarm" so the service can
        /// tell an alarm wake-up from a normal start.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                Intent fcmintent = new Intent(context, typeof(FCMFirebaseMessagingService));
                fcmintent.PutExtra("StartedBy", "Alarm");
                context.StartService(fcmintent);
            }
            catch (Exception e)
            {
                // Failures are only written to the console, so a failed service start never
                // surfaces to the caller of the alarm.
                Console.WriteLine("[AlarmReceiver.OnReceive] Exception " + e.Message);
            }

        }
    }
}
