// Stand-in for Mono.Android: Android.Util (log, display metrics, Base64, sparse arrays, dimensions, exceptions).
using System;
using System.Collections.Generic;

namespace Android.Util
{
    /// <summary>
    /// Derives from System.Exception here, unlike Mono.Android, where AndroidException derives from
    /// Java.Lang.Exception, so a catch for Java.Lang.Exception does not catch it or
    /// SettingNotFoundException.
    /// </summary>
    public class AndroidException : System.Exception
    {
        public AndroidException()
        {
        }

        public AndroidException(string message)
            : base(message)
        {
        }
    }

    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException()
        {
        }

        public AndroidRuntimeException(string message)
            : base(message)
        {
        }
    }

    /// <summary>Android's log: written to standard error as "priority/tag: message".</summary>
    public static class Log
    {
        /// <summary>Each line written (the host keeps them).</summary>
        public static event Action<string> Written;

        static int Write(char priority, string tag, string msg)
        {
            string line = priority + "/" + tag + ": " + msg;
            Console.Error.WriteLine(line);
            Written?.Invoke(line);
            return line.Length;
        }

        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
    }

    [Flags]
    public enum Base64Flags
    {
        Default = 0,
        NoPadding = 1,
        NoWrap = 2,
        Crlf = 4,
        UrlSafe = 8,
    }

    public class Base64 : Java.Lang.Object
    {
        /// <summary>Encodes as android.util.Base64 does: lines of 76 characters ending in "\n" unless NoWrap.</summary>
        public static string EncodeToString(byte[] input, [Android.Runtime.GeneratedEnum] Base64Flags flags)
        {
            string s = Convert.ToBase64String(input);
            if ((flags & Base64Flags.UrlSafe) != 0)
                s = s.Replace('+', '-').Replace('/', '_');
            if ((flags & Base64Flags.NoPadding) != 0)
                s = s.TrimEnd('=');
            if ((flags & Base64Flags.NoWrap) != 0)
                return s;
            string eol = (flags & Base64Flags.Crlf) != 0 ? "\r\n" : "\n";
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i += 76)
                sb.Append(s, i, Math.Min(76, s.Length - i)).Append(eol);
            return sb.ToString();
        }

        /// <summary>
        /// The flags argument is ignored: '-' and '_' are always read as URL-safe characters and
        /// missing padding is restored, unlike android.util.Base64, which accepts '-' and '_' only
        /// with UrlSafe. Bad input throws FormatException from Convert.FromBase64String rather than
        /// Android's IllegalArgumentException.
        /// </summary>
        public static byte[] Decode(string str, [Android.Runtime.GeneratedEnum] Base64Flags flags)
        {
            string s = str.Replace("\r", "").Replace("\n", "").Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// A new object here describes a 1080 by 1920 screen at 160 dpi and density 1, unlike
        /// Android, where a newly constructed DisplayMetrics holds zeros until a display fills it.
        /// </summary>
        public float Density { get; set; } = 1f;
        public int DensityDpi { get; set; } = 160;
        public float ScaledDensity { get; set; } = 1f;
        public float Xdpi { get; set; } = 160f;
        public float Ydpi { get; set; } = 160f;
        public int HeightPixels { get; set; } = 1920;
        public int WidthPixels { get; set; } = 1080;

        public void SetTo(DisplayMetrics o)
        {
            Density = o.Density;
            DensityDpi = o.DensityDpi;
            ScaledDensity = o.ScaledDensity;
            Xdpi = o.Xdpi;
            Ydpi = o.Ydpi;
            HeightPixels = o.HeightPixels;
            WidthPixels = o.WidthPixels;
        }
    }

    public enum ComplexUnitType
    {
        Dip = 1,
        In = 4,
        Mm = 5,
        Pt = 3,
        Px = 0,
        Sp = 2,
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension([Android.Runtime.GeneratedEnum] ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px: return value;
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In: return value * metrics.Xdpi;
                case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
                default: return 0;
            }
        }
    }

    /// <summary>Integer keys mapped to objects, in key order.</summary>
    public class SparseArray : Java.Lang.Object
    {
        readonly SortedList<int, Java.Lang.Object> items = new SortedList<int, Java.Lang.Object>();

        public virtual void Put(int key, Java.Lang.Object value) => items[key] = value;
        public virtual Java.Lang.Object Get(int key) => items.TryGetValue(key, out var v) ? v : null;
        public virtual int Size() => items.Count;
        public virtual int KeyAt(int index) => items.Keys[index];
        public virtual Java.Lang.Object ValueAt(int index) => items.Values[index];
    }
}
