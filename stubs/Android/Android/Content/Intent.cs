// Stand-in for Mono.Android: Android.Content.Intent, IntentFilter, IntentSender, ComponentName flags.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ReorderToFront = 0x00020000,
        ClearTask = 0x00008000,
    }

    /// <summary>An intent: action, data, type, categories, flags, extras and the component type it names.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly List<string> categories = new List<string>();
        Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Context = packageContext;
            ComponentType = type;
        }

        public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type)
            : this(packageContext, type)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Type = o.Type;
            Flags = o.Flags;
            Context = o.Context;
            ComponentType = o.ComponentType;
            categories.AddRange(o.categories);
            if (o.extras != null)
                extras = new Bundle(o.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories => categories;

        /// <summary>The context the intent was made in and the class it names (Intent(Context, Type)).</summary>
        public Context Context { get; private set; }
        public Type ComponentType { get; private set; }

        public ComponentName Component => ComponentType == null ? null : new ComponentName(Context, ComponentType);

        public Bundle Extras => extras == null ? null : new Bundle(extras);

        Bundle EnsureExtras() => extras ??= new Bundle();

        public virtual Intent SetAction(string action) { Action = action; return this; }
        public virtual Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public virtual Intent SetType(string type) { Type = type; Data = null; return this; }
        public virtual Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public virtual Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public virtual Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public virtual Intent AddCategory(string category) { if (!categories.Contains(category)) categories.Add(category); return this; }
        public virtual bool HasCategory(string category) => categories.Contains(category);

        public virtual Intent SetClass(Context packageContext, Type type)
        {
            Context = packageContext;
            ComponentType = type;
            return this;
        }

        public virtual Intent PutExtra(string name, string value) { EnsureExtras().PutString(name, value); return this; }
        public virtual Intent PutExtra(string name, string[] value) { EnsureExtras().PutStringArray(name, value); return this; }
        public virtual Intent PutExtra(string name, bool value) { EnsureExtras().PutBoolean(name, value); return this; }
        public virtual Intent PutExtra(string name, int value) { EnsureExtras().PutInt(name, value); return this; }
        public virtual Intent PutExtra(string name, long value) { EnsureExtras().PutLong(name, value); return this; }
        public virtual Intent PutExtra(string name, IParcelable value) { EnsureExtras().PutParcelable(name, value); return this; }
        public virtual Intent PutExtra(string name, IParcelable[] value) { EnsureExtras().PutParcelableArray(name, value); return this; }
        public virtual Intent PutExtra(string name, Bundle value) { EnsureExtras().PutBundle(name, value); return this; }
        public virtual Intent PutExtras(Bundle extras) { EnsureExtras().PutAll(extras); return this; }
        public virtual void RemoveExtra(string name) => extras?.Remove(name);

        public virtual bool HasExtra(string name) => extras != null && extras.ContainsKey(name);
        public virtual string GetStringExtra(string name) => extras?.GetString(name);
        public virtual string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);
        public virtual bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public virtual int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public virtual long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public virtual Bundle GetBundleExtra(string name) => extras?.GetBundle(name);
        /// <summary>
        /// A parcelable that is not a Java.Lang.Object comes back as null here, because of the
        /// cast.
        /// </summary>
        public virtual Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name) as Java.Lang.Object;
        public virtual IParcelable[] GetParcelableArrayExtra(string name) => extras?.GetParcelableArray(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            if (title != null)
                chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }
    }

    /// <summary>The actions and categories a receiver listens for.</summary>
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public IReadOnlyList<string> Actions => actions;

        public void AddAction(string action)
        {
            if (!actions.Contains(action))
                actions.Add(action);
        }

        public void AddCategory(string category)
        {
            if (!categories.Contains(category))
                categories.Add(category);
        }

        public bool HasAction(string action) => actions.Contains(action);
    }

    public class IntentSender : Java.Lang.Object
    {
        public class SendIntentException : Android.Util.AndroidException
        {
            public SendIntentException()
            {
            }

            public SendIntentException(string message)
                : base(message)
            {
            }
        }
    }
}
