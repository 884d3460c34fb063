// Stand-in for Mono.Android: Android.App system services (notifications, alarms, keyguard, activity manager) and PendingIntent.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
        Low = 2,
        Max = 5,
        Min = 1,
        None = 0,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, [Android.Runtime.GeneratedEnum] NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A built notification: what it shows and what a tap on it sends.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int Icon { get; set; }
        public bool AutoCancel { get; set; }
        public bool Ongoing { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public IList<(string Title, PendingIntent Intent)> Actions { get; } = new List<(string, PendingIntent)>();
        public Bundle Extras { get; } = new Bundle();
    }

    /// <summary>Keeps the channels and the posted notifications, and reports each post.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> active = new Dictionary<int, Notification>();

        public static event EventHandler<(int Id, Notification Notification)> Posted;

        public IReadOnlyDictionary<int, Notification> ActiveNotifications => active;

        /// <summary>
        /// Replaces any channel with the same id outright; Android keeps an existing channel and
        /// updates only some of its fields.
        /// </summary>
        public virtual void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        public virtual NotificationChannel GetNotificationChannel(string channelId) => channelId != null && channels.TryGetValue(channelId, out var c) ? c : null;

        /// <summary>
        /// Only records it and raises Posted; Android shows it in the status bar.
        /// </summary>
        public virtual void Notify(int id, Notification notification)
        {
            active[id] = notification;
            Posted?.Invoke(this, (id, notification));
        }

        public virtual void Cancel(int id) => active.Remove(id);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
        Immutable = 0x04000000,
        Mutable = 0x02000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000,
        UpdateCurrent = 0x08000000,
    }

    /// <summary>An intent handed to someone else to send later, as the activity start or broadcast it was made for.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags, bool broadcast)
        {
            Context = context;
            RequestCode = requestCode;
            // The intent as it was when handed over: later changes to the caller's object do not reach it.
            Intent = new Intent(intent);
            Flags = flags;
            IsBroadcast = broadcast;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }
        public bool IsBroadcast { get; }

        /// <summary>
        /// Each call makes a new object and the flags are only stored; on Android equal requests
        /// share one PendingIntent and flags such as NoCreate or UpdateCurrent change the result.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, [Android.Runtime.GeneratedEnum] PendingIntentFlags flags)
            => new PendingIntent(context, requestCode, intent, flags, false);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, [Android.Runtime.GeneratedEnum] PendingIntentFlags flags)
            => new PendingIntent(context, requestCode, intent, flags, true);

        public void Send()
        {
            if (IsBroadcast)
                Context.SendBroadcast(Intent);
            else
                Context.StartActivity(Intent);
        }
    }

    public enum AlarmType
    {
        ElapsedRealtime = 3,
        ElapsedRealtimeWakeup = 2,
        Rtc = 1,
        RtcWakeup = 0,
    }

    /// <summary>Keeps the alarms that are set; the host may fire them.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        public IList<(AlarmType Type, long TriggerAtMillis, PendingIntent Operation)> Alarms { get; } = new List<(AlarmType, long, PendingIntent)>();

        /// <summary>
        /// Alarms are only listed, never fired; Android replaces an alarm already set with an equal
        /// PendingIntent, while this adds another entry.
        /// </summary>
        public virtual void Set([Android.Runtime.GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation) => Alarms.Add((type, triggerAtMillis, operation));
        public virtual void SetExact([Android.Runtime.GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation) => Alarms.Add((type, triggerAtMillis, operation));
        public virtual void SetExactAndAllowWhileIdle([Android.Runtime.GeneratedEnum] AlarmType type, long triggerAtMillis, PendingIntent operation) => Alarms.Add((type, triggerAtMillis, operation));
        public virtual void Cancel(PendingIntent operation) => ((List<(AlarmType, long, PendingIntent)>)Alarms).RemoveAll(a => a.Item3 == operation);
    }

    public class KeyguardManager : Java.Lang.Object
    {
        public const string ActionConfirmDeviceCredential = "android.app.action.CONFIRM_DEVICE_CREDENTIAL";

        /// <summary>Whether the device has a lock screen secured by PIN, pattern or password (the host's device decides).</summary>
        public virtual bool IsDeviceSecure => false;

        /// <summary>
        /// IsDeviceSecure is fixed false here unless overridden, so this is false and the intent
        /// below null; Android reads the device's lock screen.
        /// </summary>
        public virtual bool IsKeyguardSecure => IsDeviceSecure;

        /// <summary>The system screen that asks the device's passcode (null when the lock screen is not secured).</summary>
        public virtual Intent CreateConfirmDeviceCredentialIntent(string title, string description)
            => IsKeyguardSecure ? new Intent(ActionConfirmDeviceCredential).PutExtra("android.app.extra.TITLE", title).PutExtra("android.app.extra.DESCRIPTION", description) : null;
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Fills in .NET GC memory figures and never sets LowMemory; Android reports the device's
        /// RAM.
        /// </summary>
        public virtual void GetMemoryInfo(MemoryInfo outInfo)
        {
            var info = GC.GetGCMemoryInfo();
            outInfo.TotalMem = info.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem { get; set; }
            public long TotalMem { get; set; }
            public bool LowMemory { get; set; }
        }
    }
}
