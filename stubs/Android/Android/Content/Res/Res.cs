// Stand-in for Mono.Android: Android.Content.Res (resources, configuration, assets).
using System.IO;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Landscape = 2,
        Portrait = 1,
        Square = 3,
        Undefined = 0,
    }

    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration o)
        {
            if (o == null)
                return;
            FontScale = o.FontScale;
            Locale = o.Locale;
            Orientation = o.Orientation;
        }

        public float FontScale { get; set; } = 1f;
        public Java.Util.Locale Locale { get; set; }
        /// <summary>
        /// Orientation starts as Portrait here, while a new Android Configuration starts as
        /// undefined.
        /// </summary>
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>The app's resources: configuration, display metrics and strings by id.</summary>
    public class Resources : Java.Lang.Object
    {
        public virtual Configuration Configuration { get; } = new Configuration();
        public virtual Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>
        /// Every id throws NotFoundException in this stub, unlike Android, which returns the string
        /// for ids the app defines.
        /// </summary>
        public virtual string GetString(int id) => throw new NotFoundException("String resource ID #0x" + id.ToString("x"));

        public static Resources System { get; } = new Resources();

        public class NotFoundException : Android.Util.AndroidRuntimeException
        {
            public NotFoundException(string name)
                : base(name)
            {
            }
        }
    }

    /// <summary>The app's assets, read from a folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        readonly string root;

        public AssetManager(string root)
        {
            this.root = root;
        }

        public Stream Open(string fileName)
        {
            string path = Path.Combine(root ?? string.Empty, fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            string dir = Path.Combine(root ?? string.Empty, path);
            if (!Directory.Exists(dir))
                return new string[0];
            var entries = Directory.GetFileSystemEntries(dir);
            for (int i = 0; i < entries.Length; i++)
                entries[i] = Path.GetFileName(entries[i]);
            return entries;
        }
    }
}
