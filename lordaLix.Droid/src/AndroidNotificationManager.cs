using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using lordaLix.RT;
using Xamarin.Forms;

[assembly: Dependency(typeof(lordaLix.Droid.AndroidNotificationManager))]
namespace lordaLix.Droid
{
    /// <summary>
    /// Local notifications: shown at once, or at a given time through an alarm that AlarmHandler
    /// receives. Tapping one opens MainActivity with the title and message extras, which
    /// MainActivity.CreateNotificationFromIntent hands back to ReceiveNotification.
    /// </summary>
    public class AndroidNotificationManager : INotificationManager
    {
        #region Declaration
        /// <summary>
        /// The same channel FCMFirebaseMessagingService posts to.
        /// </summary>
        static readonly string channelId = Resource.String.default_notification_channel_id.ToString();

        /// <summary>
        /// Set by CreateNotificationChannel. Only the first instance creates the channel in its
        /// constructor, so later instances create it on their first SendNotification.
        /// </summary>
        bool channelInitialized = false;
        /// <summary>
        /// Raised after every Show, so each notification gets its own id and never replaces an
        /// earlier one still on screen.
        /// </summary>
        int messageId = 0;
        /// <summary>
        /// Request code shared by alarm and tap intents. A fresh code per intent stops
        /// UpdateCurrent from overwriting the extras of an earlier pending intent.
        /// </summary>
        int pendingIntentId = 0;

        NotificationManager manager;

        public event EventHandler NotificationReceived;

        /// <summary>
        /// The last instance created, so AlarmHandler can reuse it while the app runs.
        /// </summary>
        public static AndroidNotificationManager Instance { get; private set; }
        #endregion

        public AndroidNotificationManager() => Initialize();

        public void Initialize()
        {
            try
            {
                // Only the first instance becomes Instance. A later one still works but leaves
                // Instance pointing at the first.
                if (Instance == null)
                {
                    CreateNotificationChannel();
                    Instance = this;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[AndroidNotificationManager.Initialize] Exception ", ex);
            }
        }

        /// <summary>
        /// Without a time the notification shows now; with one, an exact alarm fires AlarmHandler
        /// at that time.
        /// </summary>
        public void SendNotification(string title, string message, DateTime? notifyTime = null)
        {
            try
            {
                if (!channelInitialized)
                {
                    CreateNotificationChannel();
                }

                if (notifyTime != null)
                {
                    Intent intent = new Intent(Android.App.Application.Context, typeof(AlarmHandler));
                    intent.PutExtra(MainActivity.TitleKey, title);
                    intent.PutExtra(MainActivity.MessageKey, message);

                    // A new request code per alarm keeps two scheduled notifications apart.
                    // Reusing a code would replace the earlier alarm's title and message.
                    PendingIntent pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
                    long triggerTime = GetNotifyTime(notifyTime.Value);
                    AlarmManager alarmManager = (AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService);
                    // From API 26 the alarm may also fire while the device is idle; older versions
                    // use a plain exact alarm.
                    if ((int)Build.VERSION.SdkInt >= 26)
                    {
                        alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, triggerTime, pendingIntent);
                    }
                    else
                    {
                        alarmManager.SetExact(AlarmType.RtcWakeup, triggerTime, pendingIntent);
                    }
                }
                else
                {
                    Show(title, message);
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[AndroidNotificationManager.SendNotification] Exception ", ex);
            }
        }

        public void ReceiveNotification(string title, string message)
        {
            var args = new NotificationEventArgs()
            {
                Title = title,
                Message = message,
            };
            // Subscribers get a null sender and read everything from the args.
            NotificationReceived?.Invoke(null, args);
        }

        public void Show(string title, string message)
        {
            try
            {
                Intent intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                intent.PutExtra(MainActivity.TitleKey, title);
                intent.PutExtra(MainActivity.MessageKey, message);

                PendingIntent pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);

                NotificationCompat.Builder builder = new NotificationCompat.Builder(Android.App.Application.Context, channelId)
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle(title)
                    .SetContentText(message)
                    .SetSmallIcon(Resource.Drawable.unify_white)
                    .SetAutoCancel(true);

                // Show can run before any channel setup, so the system service is fetched on first
                // use.
                if (manager == null)
                {
                    manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);
                }
                manager.Notify(messageId++, builder.Build());
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[AndroidNotificationManager.Show] Exception ", ex);
            }
        }

        /// <summary>
        /// Channels exist only from API 26; older versions post without one.
        /// </summary>
        void CreateNotificationChannel()
        {
            manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);

            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // Creating a channel that already exists is skipped. Its user-visible name comes
                // from the same string resource as the id.
                if (manager.GetNotificationChannel(channelId) == null)
                {
                    manager.CreateNotificationChannel(new NotificationChannel(channelId, Android.App.Application.Context.GetString(Resource.String.default_notification_channel_id), NotificationImportance.High));
                }
            }

            channelInitialized = true;
        }

        /// <summary>
        /// Alarm times are milliseconds since 1970-01-01 UTC.
        /// </summary>
        long GetNotifyTime(DateTime notifyTime)
        {
            // Unspecified or local times are taken as device local time. Example: 1970-01-01
            // 00:00:10 UTC gives 10000.
            return (long)(notifyTime.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
        }
    }
}
