// Stand-in for Xamarin.Firebase.Common (Firebase.FirebaseApp) and Xamarin.Firebase.Messaging (Firebase.Messaging).
using System;
using System.Collections.Generic;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp instance;

        FirebaseApp(Context context)
        {
            ApplicationContext = context;
        }

        public Context ApplicationContext { get; }

        /// <summary>Initialises the default app once; later calls return it.</summary>
        public static FirebaseApp InitializeApp(Context context) => instance ??= new FirebaseApp(context);

        public static FirebaseApp Instance => instance ?? throw new Java.Lang.IllegalStateException("Default FirebaseApp is not initialized in this process. Make sure to call FirebaseApp.initializeApp(Context) first.");
    }
}

namespace Firebase.Messaging
{
    /// <summary>Cloud messaging: the instance's registration token (made once per process run by the stand-in).</summary>
    public class FirebaseMessaging : Java.Lang.Object
    {
        static readonly FirebaseMessaging instance = new FirebaseMessaging();
        string token;

        public static FirebaseMessaging Instance => instance;

        public bool AutoInitEnabled { get; set; } = true;

        public virtual Android.Gms.Tasks.Task GetToken()
        {
            var source = new Android.Gms.Tasks.TaskCompletionSource();
            token ??= Guid.NewGuid().ToString("N");
            source.SetResult(new Java.Lang.String(token));
            return source.Task;
        }
    }

    /// <summary>The app's messaging service. Android starts it with a MESSAGING_EVENT intent for each push that arrives;
    /// the data keys of the push are the intent's extras, handed to OnMessageReceived as the message's data.</summary>
    public class FirebaseMessagingService : Android.App.Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public override Android.OS.IBinder OnBind(Intent intent) => null;

        public override Android.App.StartCommandResult OnStartCommand(Intent intent, Android.App.StartCommandFlags flags, int startId)
        {
            if (intent?.Action == MessagingEvent)
            {
                var data = new Dictionary<string, string>();
                var extras = intent.Extras;
                foreach (string key in extras?.KeySet() ?? (ICollection<string>)new string[0])
                    data[key] = extras.GetString(key);
                OnMessageReceived(new RemoteMessage(data) { MessageId = Guid.NewGuid().ToString("N") });
            }
            return Android.App.StartCommandResult.NotSticky;
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
        public string MessageId { get; set; }
        public string From { get; set; }
    }
}
