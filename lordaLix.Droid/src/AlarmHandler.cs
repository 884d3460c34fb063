using Android.Content;
using Android.OS;

namespace lordaLix.Droid
{
    /// <summary>
    /// Local Notification AlarmHandler is to handle Alarm manager's alarm for showing local notification in background only
    /// </summary>
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver")]
    public class AlarmHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Alarms fired without extras show nothing, so any scheduled intent must carry "title"
            // and "message" extras.
            if (intent?.Extras != null)
            {
                string title = intent.GetStringExtra("title");
                string message = intent.GetStringExtra("message");
                // Falls back to a new manager when no shared instance exists, since the receiver
                // can run while the app process has no live UI.
                var notificationManager = (AndroidNotificationManager.Instance ?? new AndroidNotificationManager());
                notificationManager.Show(title, message);
            }
        }
    }
}
