// Stand-in for Xamarin.AndroidX.Core: AndroidX.Core.App (ActivityCompat, NotificationCompat, RemoteInput) and AndroidX.Core.Content.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    /// <summary>Hands out content:// URIs for the app's files under the provider's authority.</summary>
    public class FileProvider : ContentProvider
    {
        /// <summary>
        /// There is no check against the provider's configured paths: every file maps under a root
        /// segment, whereas FileProvider throws IllegalArgumentException for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            string path = file.AbsolutePath.Replace('\\', '/');
            return Android.Net.Uri.Parse("content://" + authority + "/root" + (path.StartsWith("/") ? string.Empty : "/") + path);
        }
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityDefault = 0;
        public const int PriorityHigh = 1;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public virtual Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
            public virtual Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public virtual Builder SetContentText(string text) { notification.Text = text; return this; }
            public virtual Builder SetSmallIcon(int icon) { notification.Icon = icon; return this; }
            public virtual Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public virtual Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }
            /// <summary>
            /// Both the when flag and the priority are ignored in this stub and never reach the
            /// notification.
            /// </summary>
            public virtual Builder SetShowWhen(bool show) => this;
            public virtual Builder SetPriority(int pri) => this;
            public virtual Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }

            public virtual Builder AddAction(Action action)
            {
                // Only the title and intent are kept; the action's icon and remote inputs are
                // dropped.
                notification.Actions.Add((action.Title, action.ActionIntent));
                return this;
            }

            public virtual Builder SetStyle(Style style)
            {
                if (style is BigTextStyle big && big.Text != null)
                    notification.Extras.PutString("android.bigText", big.Text);
                return this;
            }

            /// <summary>
            /// Returns the same object on every call, so later setter calls change notifications
            /// already built.
            /// </summary>
            public virtual Notification Build() => notification;
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }

            public virtual BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Action : Java.Lang.Object
        {
            Action(int icon, string title, PendingIntent intent, IList<RemoteInput> remoteInputs)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
                RemoteInputs = remoteInputs;
            }

            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
            public IList<RemoteInput> RemoteInputs { get; }

            public class Builder : Java.Lang.Object
            {
                readonly int icon;
                readonly string title;
                readonly PendingIntent intent;
                readonly List<RemoteInput> remoteInputs = new List<RemoteInput>();

                public Builder(int icon, string title, PendingIntent intent)
                {
                    this.icon = icon;
                    this.title = title;
                    this.intent = intent;
                }

                public Builder AddRemoteInput(RemoteInput remoteInput)
                {
                    remoteInputs.Add(remoteInput);
                    return this;
                }

                public Action Build() => new Action(icon, title, intent, remoteInputs);
            }
        }
    }

    /// <summary>Text typed into a notification's reply field; the results travel in the intent under ResultsClipLabel.</summary>
    public sealed class RemoteInput : Java.Lang.Object
    {
        public const string ExtraResultsData = "android.remoteinput.resultsData";

        RemoteInput(string resultKey, string label)
        {
            ResultKey = resultKey;
            Label = label;
        }

        public string ResultKey { get; }
        public string Label { get; }

        public static Bundle GetResultsFromIntent(Intent intent) => intent?.GetBundleExtra(ExtraResultsData);

        /// <summary>
        /// The inputs array is ignored and the bundle goes in as a plain extra, whereas AndroidX
        /// puts the results in the intent's ClipData.
        /// </summary>
        public static void AddResultsToIntent(RemoteInput[] remoteInputs, Intent intent, Bundle results) => intent.PutExtra(ExtraResultsData, results);

        public sealed class Builder : Java.Lang.Object
        {
            readonly string resultKey;
            string label;

            public Builder(string resultKey)
            {
                this.resultKey = resultKey;
            }

            public Builder SetLabel(string label)
            {
                this.label = label;
                return this;
            }

            public RemoteInput Build() => new RemoteInput(resultKey, label);
        }
    }
}
