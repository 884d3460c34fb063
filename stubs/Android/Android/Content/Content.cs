// Stand-in for Mono.Android: Android.Content (receivers, content resolver, preferences, dialog events, restrictions).
using System;
using System.Collections.Generic;
using System.IO;
using Android.OS;

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        public Android.App.Result ResultCode { get; set; }
        public string ResultData { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
    }

    public class ActivityNotFoundException : Android.Util.AndroidRuntimeException
    {
        public ActivityNotFoundException()
        {
        }

        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public IDictionary<string, object> Values => values;
        public int Size() => values.Count;

        public void Put(string key, string value) => values[key] = value;
        public void Put(string key, int value) => values[key] = value;
        public void Put(string key, long value) => values[key] = value;
        public void Put(string key, bool value) => values[key] = value;
        public void Put(string key, double value) => values[key] = value;
    }

    public abstract class ContentResolver : Java.Lang.Object
    {
        public abstract Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);

        public abstract Stream OpenInputStream(Android.Net.Uri uri);

        public abstract Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values);

        public abstract string GetType(Android.Net.Uri url);
    }

    public abstract class ContentProvider : Java.Lang.Object
    {
    }

    public interface ISharedPreferences : IDisposable
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        void Apply();
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    /// <summary>Managed app configuration (restrictions) that a device administrator pushes; the host may fill it.</summary>
    public class RestrictionsManager : Java.Lang.Object
    {
        /// <summary>
        /// An empty bundle unless a subclass overrides it, whereas Android returns the restrictions
        /// the device administrator has set for the app.
        /// </summary>
        public virtual Bundle ApplicationRestrictions { get; } = new Bundle();
    }
}

namespace Android.Content
{
    /// <summary>Shared preferences kept in memory (one store per name); the host may replace it by a file-backed store.</summary>
    public class MemorySharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, MemorySharedPreferences> stores = new Dictionary<string, MemorySharedPreferences>();

        protected readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static MemorySharedPreferences Get(string name)
        {
            lock (stores)
            {
                if (!stores.TryGetValue(name ?? string.Empty, out var store))
                    stores[name ?? string.Empty] = store = new MemorySharedPreferences();
                return store;
            }
        }

        public IDictionary<string, object> All
        {
            get { lock (values) return new Dictionary<string, object>(values); }
        }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>
        /// A stored value of another type gives defValue here, unlike Android, which throws a
        /// ClassCastException when the stored type does not match the getter.
        /// </summary>
        T Get<T>(string key, T defValue) { lock (values) return values.TryGetValue(key, out object v) && v is T t ? t : defValue; }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);

        /// <summary>Called after an editor's changes are applied (a file-backed store saves here).</summary>
        protected virtual void OnChanged()
        {
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly MemorySharedPreferences owner;
            readonly Dictionary<string, object> puts = new Dictionary<string, object>();
            readonly List<string> removes = new List<string>();
            bool clear;

            public Editor(MemorySharedPreferences owner)
            {
                this.owner = owner;
            }

            ISharedPreferencesEditor Put(string key, object value) { puts[key] = value; return this; }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) { removes.Add(key); return this; }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }

            /// <summary>
            /// Apply runs Commit at once on the calling thread, so OnChanged and any save it does
            /// happen before Apply returns; Android's apply writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (owner.values)
                {
                    if (clear)
                        owner.values.Clear();
                    foreach (string key in removes)
                        owner.values.Remove(key);
                    foreach (var pair in puts)
                    {
                        if (pair.Value == null)
                            owner.values.Remove(pair.Key);
                        else
                            owner.values[pair.Key] = pair.Value;
                    }
                }
                owner.OnChanged();
                return true;
            }
        }
    }
}
