/*
 * Android service that, when the app's task is swiped out of recents, marks the app as killed and
 * schedules an alarm. The alarm is an exact wall-clock wakeup five seconds later that broadcasts
 * to AlarmReceiver, after which the service stops itself.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using lordaLix.RT;
using Application = Android.App.Application;

namespace lordaLix.Droid
{
    [Service]
    public class OnClearFromRecentService : Service
    {
        public OnClearFromRecentService() { }
        public override IBinder OnBind(Intent intent)
        {
            // Returning null means clients cannot bind, so the service is only ever started.
            return null;
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
            Console.WriteLine("unify OnClearFromRecentService OnTaskRemoved Alarm Starts");
            AppManager.IsAppKilled = true;
            var intent = new Intent(this, typeof(AlarmReceiver));
            PendingIntent pendingIntent = null;
            // From API 31 a PendingIntent must declare its mutability or creation fails. Request
            // code 0 with UpdateCurrent reuses any matching pending intent instead of adding
            // another.
            if ((int)Build.VERSION.SdkInt >= 31)
            {
                pendingIntent = PendingIntent.GetBroadcast(this ,0 , intent ,PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent);
            }
            else
            {
                pendingIntent = PendingIntent.GetBroadcast(this, 0, intent, PendingIntentFlags.UpdateCurrent);
            }
            AlarmManager alarmManager = (AlarmManager)this.GetSystemService(AlarmService);
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // RtcWakeup at now plus 5000 ms wakes the device five seconds later, even while
                // idle on API 26 and above.
                alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, JavaSystem.CurrentTimeMillis() + 5000, pendingIntent);
            }
            else { 
                alarmManager.SetExact(AlarmType.RtcWakeup, JavaSystem.CurrentTimeMillis() + 5000, pendingIntent);
            }
            Console.WriteLine("unify OnClearFromRecentService OnTaskRemoved Alarm Ends");

            this.StopSelf();
        }
        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            Console.WriteLine("unify OnClearFromRecentService OnStartCommand Alarm Starts");
            // Sticky asks Android to recreate the service after the system kills it.
            return StartCommandResult.Sticky;
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
            Console.WriteLine("unify OnClearFromRecentService OnDestroy Alarm Starts");
        }
    }
}
