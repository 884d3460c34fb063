// Stand-in for Mono.Android: Android.OS.Bundle and IParcelable (a string-keyed map of values).
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    /// <summary>A bundle keeps its values in a dictionary.</summary>
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle b)
        {
            if (b != null)
                PutAll(b);
        }

        public bool IsEmpty => map.Count == 0;
        public int Size() => map.Count;
        public ICollection<string> KeySet() => map.Keys;

        public bool ContainsKey(string key) => key != null && map.ContainsKey(key);
        public void Remove(string key) { if (key != null) map.Remove(key); }
        public void Clear() => map.Clear();

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle.map)
                map[pair.Key] = pair.Value;
        }

        public Java.Lang.Object Get(string key)
        {
            object value = Value(key);
            switch (value)
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return new Java.Lang.String(s);
                case int i: return new Java.Lang.Integer(i);
                case bool b: return new Java.Lang.Boolean(b);
                // Long, double, array and other values come back as a Java string of their text,
                // where Android returns the boxed Java object.
                default: return new Java.Lang.String(value.ToString());
            }
        }

        object Value(string key) => key != null && map.TryGetValue(key, out object value) ? value : null;

        T Get<T>(string key, T defaultValue) => Value(key) is T value ? value : defaultValue;

        /// <summary>
        /// A null key throws in the dictionary here, whereas Android's Bundle accepts a null key.
        /// </summary>
        public void PutString(string key, string value) => map[key] = value;
        public void PutStringArray(string key, string[] value) => map[key] = value;
        public void PutCharSequence(string key, string value) => map[key] = value;
        public void PutBoolean(string key, bool value) => map[key] = value;
        public void PutInt(string key, int value) => map[key] = value;
        public void PutLong(string key, long value) => map[key] = value;
        public void PutDouble(string key, double value) => map[key] = value;
        public void PutParcelable(string key, IParcelable value) => map[key] = value;
        public void PutParcelableArray(string key, IParcelable[] value) => map[key] = value;
        public void PutBundle(string key, Bundle value) => map[key] = value;

        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public string GetCharSequence(string key) => Get<string>(key, null);
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public long GetLong(string key) => Get(key, 0L);
        public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
        public double GetDouble(string key) => Get(key, 0d);
        public IParcelable GetParcelable(string key) => Get<IParcelable>(key, null);
        public IParcelable[] GetParcelableArray(string key) => Get<IParcelable[]>(key, null);
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
    }
}
