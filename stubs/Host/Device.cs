// The host's device: the app's base context (files, directories, assets, shared preferences under one app-data
// folder; system services; activity and service starts handed to the instrumentation), its resources (the app's
// values by the ids of its Resource class) and the package manager. LORDALIX_PASSCODE=on secures the lock screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

namespace lordaLix.Host
{
    /// <summary>The app's base context on the host: everything lives under the app-data folder DataDir.</summary>
    public sealed class DeviceContext : Context
    {
        readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        readonly Dictionary<string, FileSharedPreferences> prefs = new Dictionary<string, FileSharedPreferences>();
        readonly AssetManager assets;
        readonly PackageManager packageManager;
        readonly string packageName;

        public DeviceContext(string dataDir, DeviceInstrumentation instrumentation)
        {
            DataDir = Path.GetFullPath(dataDir);
            Instrumentation = instrumentation;
            Directory.CreateDirectory(DataDir);
            assets = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
            string manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            XElement root = File.Exists(manifest) ? XDocument.Load(manifest).Root : null;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            packageName = (string)root?.Attribute("package") ?? "lordaLix";
            packageManager = new DevicePackageManager(packageName, (string)root?.Attribute(android + "versionName") ?? "1.0");
            Android.OS.Environment.ExternalStorageDirectory = new Java.IO.File(Dir("sdcard"));
        }

        public string DataDir { get; }
        public DeviceInstrumentation Instrumentation { get; }
        public Android.App.Application Application { get; internal set; }
        public List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers { get; } = new List<(BroadcastReceiver, IntentFilter)>();

        string Dir(params string[] parts)
        {
            string dir = Path.Combine(new[] { DataDir }.Concat(parts).ToArray());
            Directory.CreateDirectory(dir);
            return dir;
        }

        public override Context ApplicationContext => (Context)Application ?? this;
        public override AssetManager Assets => assets;
        public override PackageManager PackageManager => packageManager;
        public override string PackageName => packageName;
        public override ApplicationInfo ApplicationInfo => new ApplicationInfo { DataDir = DataDir, SourceDir = AppContext.BaseDirectory };
        public override Java.IO.File FilesDir => new Java.IO.File(Dir("files"));
        /// <summary>
        /// The creation mode is ignored.
        /// </summary>
        public override Java.IO.File GetDir(string name, FileCreationMode mode) => new Java.IO.File(Dir("app_" + (name ?? "null")));
        public override Java.IO.File GetExternalFilesDir(string type)
            => new Java.IO.File(type == null ? Dir("sdcard", "Android", "data", packageName, "files") : Dir("sdcard", "Android", "data", packageName, "files", type));

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (prefs)
            {
                if (!prefs.TryGetValue(name, out var store))
                    prefs[name] = store = new FileSharedPreferences(Path.Combine(Dir("shared_prefs"), name + ".json"));
                return store;
            }
        }

        /// <summary>
        /// Every permission reads as granted in this stub, whereas Android answers from what the
        /// user allowed.
        /// </summary>
        public override Permission CheckSelfPermission(string permission) => Permission.Granted;

        /// <summary>The documents the user picked (content Uris of files on the host).</summary>
        public DocumentResolver Documents { get; } = new DocumentResolver();

        public override ContentResolver ContentResolver => Documents;

        public override Resources Resources { get; } = new DeviceResources(new Configuration());

        /// <summary>A context like this one whose resources have the given configuration.</summary>
        public override Context CreateConfigurationContext(Configuration overrideConfiguration) => new ConfigurationContext(this, overrideConfiguration);

        sealed class ConfigurationContext : ContextWrapper
        {
            readonly Resources resources;

            public ConfigurationContext(Context @base, Configuration configuration)
                : base(@base)
            {
                resources = new DeviceResources(new Configuration(configuration));
            }

            public override Resources Resources => resources;
        }

        sealed class DeviceResources : Resources
        {
            static Dictionary<int, string> strings;

            public DeviceResources(Configuration configuration)
            {
                Configuration = configuration;
            }

            public override Configuration Configuration { get; }

            public override string GetString(int id)
            {
                strings ??= Strings();
                return strings.TryGetValue(id, out string value) ? value : base.GetString(id);
            }

            /// <summary>The app's strings (Resources/values/*.xml) by the ids its Resource.String class gives their names;
            /// aapt's escapes (\', \", \n, \t, \\) are undone and surrounding quotes dropped.</summary>
            static Dictionary<int, string> Strings()
            {
                var byName = new Dictionary<string, string>();
                // Only Resources/values and its string elements are read, so strings ignore the
                // configuration. A context from CreateConfigurationContext with another locale
                // gets these same values, unlike Android, which picks a qualified values folder.
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
                foreach (string file in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml") : new string[0])
                    foreach (XElement e in XDocument.Load(file).Root.Elements("string"))
                        byName[(string)e.Attribute("name")] = global::System.Text.RegularExpressions.Regex.Replace(e.Value.Trim().Trim('"'), @"\\(.)",
                            m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
                var ids = new Dictionary<int, string>();
                foreach (var field in AppResource("String")?.GetFields(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Static) ?? new global::System.Reflection.FieldInfo[0])
                    if (field.FieldType == typeof(int) && byName.TryGetValue(field.Name, out string value))
                        ids[(int)field.GetValue(null)] = value;
                return ids;
            }
        }

        /// <summary>The lock screen, secured by a passcode when LORDALIX_PASSCODE is on.</summary>
        sealed class DeviceKeyguard : Android.App.KeyguardManager
        {
            public override bool IsDeviceSecure => string.Equals(Environment.GetEnvironmentVariable("LORDALIX_PASSCODE"), "on", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A class of the app's Resource (Layout, Id, String, ...): the ids aapt gave its resources.</summary>
        internal static Type AppResource(string kind)
            => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(a.GetName().Name + ".Resource+" + kind)).FirstOrDefault(t => t != null);

        /// <summary>The name of a resource id in the app's Resource class of that kind.</summary>
        internal static string AppResourceName(string kind, int id)
            => AppResource(kind)?.GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;

        public override Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (services.TryGetValue(name ?? string.Empty, out var service))
                    return service;
                switch (name)
                {
                    case ConnectivityService: service = new Android.Net.ConnectivityManager(); break;
                    case NotificationService: service = new Android.App.NotificationManager(); break;
                    case KeyguardService: service = new DeviceKeyguard(); break;
                    case AlarmService: service = new Android.App.AlarmManager(); break;
                    case RestrictionsService: service = new RestrictionsManager(); break;
                    case WifiService: service = new Android.Net.Wifi.WifiManager(); break;
                    case ShortcutService: service = KeptShortcuts(); break;
                    case Android.Views.LayoutInflater.LayoutInflaterService: service = new DeviceLayoutInflater(this); break;
                    case Android.App.Activity.WindowService: service = new Android.Views.WindowManager(Resources.DisplayMetrics); break;
                    // The device is a GSM phone with an NFC adapter and a printer that saves PDF files.
                    case TelephonyService: service = new Android.Telephony.TelephonyManager(Android.Telephony.PhoneType.Gsm); break;
                    case NfcService: service = new Android.Nfc.NfcManager(new Android.Nfc.NfcAdapter()); break;
                    case PrintService: service = new Android.Print.PrintManager(Dir("print")); break;
                    default: service = base.GetSystemService(name); break;
                }
                if (service != null)
                    services[name] = service;
                return service;
            }
        }

        /// <summary>The app's dynamic shortcuts, which the launcher keeps while the app is not running: shortcuts.txt in the
        /// app-data folder, one a line (id, label, the intent's action, data and activity class).</summary>
        ShortcutManager KeptShortcuts()
        {
            var manager = new ShortcutManager();
            string file = Path.Combine(DataDir, "shortcuts.txt");
            if (File.Exists(file))
                manager.SetDynamicShortcuts(File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => p.Length == 5).Select(p =>
                    new ShortcutInfo.Builder(this, p[0]).SetShortLabel(p[1]).SetLongLabel(p[1])
                        .SetIntent(new Intent(p[2], Android.Net.Uri.Parse(p[3]), this, p[4].Length == 0 ? null : Type.GetType(p[4]))).Build()).ToList());
            manager.Changed += (s, e) => File.WriteAllLines(file, manager.DynamicShortcuts.Select(i =>
                string.Join("\t", i.Id, i.ShortLabel, i.Intent?.Action, i.Intent?.Data, i.Intent?.ComponentType?.AssemblyQualifiedName)));
            return manager;
        }

        public override void StartActivity(Intent intent) => Instrumentation.ExecStartActivity(this, intent, -1);

        public override ComponentName StartService(Intent service) => Instrumentation.StartService(this, service);

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
                Receivers.Add((receiver, filter));
            // Always null because this stub keeps no sticky broadcasts, while Android returns the
            // current sticky intent that matches the filter.
            return null;
        }

        public override void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (Receivers)
                Receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>Delivers the broadcast on the main thread: an explicit one to a new instance of the receiver class it names
        /// (as for a receiver of the manifest), any other to each registered receiver whose filter has its action.</summary>
        public override void SendBroadcast(Intent intent)
        {
            if (intent.ComponentType != null && typeof(BroadcastReceiver).IsAssignableFrom(intent.ComponentType))
            {
                var named = (BroadcastReceiver)Activator.CreateInstance(intent.ComponentType);
                Instrumentation.Post(() => named.OnReceive(ApplicationContext, intent));
                return;
            }
            List<BroadcastReceiver> targets;
            // Only the action is matched. Android's IntentFilter matching also checks the intent's
            // categories and data.
            lock (Receivers)
                targets = Receivers.Where(r => r.Filter?.HasAction(intent.Action) ?? false).Select(r => r.Receiver).ToList();
            foreach (var receiver in targets)
                Instrumentation.Post(() => receiver.OnReceive(ApplicationContext, intent));
        }
    }

    /// <summary>The documents provider: each picked file gets a content Uri that opens it (name, type and bytes).</summary>
    public sealed class DocumentResolver : ContentResolver
    {
        const string Authority = "com.android.externalstorage.documents";
        readonly List<string> files = new List<string>();

        /// <summary>The content Uri of the given file, as the document picker hands it to the app.</summary>
        public Android.Net.Uri Add(string path)
        {
            lock (files)
            {
                files.Add(Path.GetFullPath(path));
                // The Uri's last segment is the file's 1-based position in the list, so adding the
                // same path twice gives two Uris, document/1 and document/2.
                return Android.Net.Uri.Parse("content://" + Authority + "/document/" + files.Count);
            }
        }

        string File(Android.Net.Uri uri)
        {
            lock (files)
                if (uri?.Scheme == "content" && uri.Authority == Authority && int.TryParse(uri.LastPathSegment, out int n) && n >= 1 && n <= files.Count)
                    return files[n - 1];
            throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }

        public override Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(File(uri));

        public override string GetType(Android.Net.Uri url)
            => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(File(url)).TrimStart('.')) ?? "application/octet-stream";

        /// <summary>
        /// Projection, selection and sort order are ignored. Every query gives one row with the
        /// display name and _size columns, and MoveToFirst is always true.
        /// </summary>
        public override Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
            => new Row(new Dictionary<string, string>
            {
                [Android.Provider.MediaStore.MediaColumns.DisplayName] = Path.GetFileName(File(uri)),
                ["_size"] = new FileInfo(File(uri)).Length.ToString(),
            });

        public override Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => throw new Java.Lang.IllegalArgumentException("Unknown URL " + url);

        /// <summary>A cursor over one row.</summary>
        sealed class Row : Java.Lang.Object, Android.Database.ICursor
        {
            readonly List<KeyValuePair<string, string>> columns;

            public Row(Dictionary<string, string> values)
            {
                columns = values.ToList();
            }

            public void Close()
            {
            }

            public int GetColumnIndex(string columnName) => columns.FindIndex(c => c.Key == columnName);
            public string GetString(int columnIndex) => columns[columnIndex].Value;
            public bool MoveToFirst() => true;
        }
    }

    /// <summary>Builds views from the app's own layout files (Resources/layout/NAME.xml beside the host, as the APK carries
    /// them): the layout's name and each android:id come from the app's Resource class, so FindViewById finds the views.</summary>
    public sealed class DeviceLayoutInflater : Android.Views.LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public DeviceLayoutInflater(Context context)
            : base(context)
        {
        }

        public override Android.Views.LayoutInflater CloneInContext(Context newContext) => new DeviceLayoutInflater(newContext);

        public override Android.Views.View Inflate(int resource, Android.Views.ViewGroup root, bool attachToRoot)
        {
            // The app's Resource.Layout class names the layout; Resource.Id gives the view ids.
            string layout = DeviceContext.AppResourceName("Layout", resource);
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", layout + ".xml");
            if (layout == null || !File.Exists(path))
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            Android.Views.View view = Build(XDocument.Load(path).Root, DeviceContext.AppResource("Id"));
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        Android.Views.View Build(XElement element, Type ids)
        {
            string name = element.Name.LocalName;
            // A dotted name matches a type's full name ignoring case. A bare name is looked up in
            // Android.Widget, then Android.Webkit, then Android.Views.
            Type type = name.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(t => t != null)
                : new[] { "Android.Widget.", "Android.Webkit.", "Android.Views." }.Select(n => typeof(Android.Views.View).Assembly.GetType(n + name)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new Android.Content.Res.Resources.NotFoundException("Binary XML file: Error inflating class " + name);
            var withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
            // Views get a null attribute set, so of the layout's attributes only android:id and
            // android:text take effect. Sizes, margins and the rest are dropped, unlike Android's
            // inflater.
            var view = (Android.Views.View)(withAttributes != null ? withAttributes.Invoke(new object[] { Context, null }) : Activator.CreateInstance(type, Context));
            string id = (string)element.Attribute(android + "id");
            if (id != null)
                view.Id = (int)ids.GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            if (view is Android.Widget.TextView text && element.Attribute(android + "text") != null)
                text.Text = (string)element.Attribute(android + "text");
            // Each child element becomes a view added to its parent cast as a ViewGroup. Include
            // and merge tags get no special handling and fail the type lookup above.
            foreach (XElement child in element.Elements())
                ((Android.Views.ViewGroup)view).AddView(Build(child, ids));
            return view;
        }
    }

    /// <summary>Shared preferences kept in a JSON file (strings, booleans, ints and longs keep their type).</summary>
    public sealed class FileSharedPreferences : MemorySharedPreferences
    {
        readonly string path;

        public FileSharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            foreach (var item in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
            {
                string[] typed = item.Value.GetString().Split(':', 2);
                values[item.Key] = typed[0] switch
                {
                    "b" => bool.Parse(typed[1]),
                    "i" => int.Parse(typed[1]),
                    "l" => long.Parse(typed[1]),
                    _ => (object)typed[1],
                };
            }
        }

        protected override void OnChanged()
        {
            Dictionary<string, string> copy;
            // Values other than bool, int and long are written with the s: prefix and come back as
            // strings after a reload. The two-part split keeps later colons, so s:a:b reads back
            // as a:b.
            lock (values)
                copy = values.ToDictionary(v => v.Key, v => (v.Value is bool ? "b:" : v.Value is int ? "i:" : v.Value is long ? "l:" : "s:") + v.Value);
            File.WriteAllText(path, JsonSerializer.Serialize(copy));
        }
    }

    /// <summary>Knows the installed packages: this app (from its manifest) and the device's system web view (the WebView
    /// provider the phone ships).</summary>
    sealed class DevicePackageManager : PackageManager
    {
        readonly Dictionary<string, string> versionNames;

        public DevicePackageManager(string packageName, string versionName)
        {
            versionNames = new Dictionary<string, string> { [packageName] = versionName, ["com.google.android.webview"] = "119.0.6045.193" };
        }

        public override PackageInfo GetPackageInfo(string name, PackageInfoFlags flags)
        {
            // Only this app and the web view package are known, and any other name throws
            // NameNotFoundException. The flags are ignored, so Signatures is always empty.
            if (name == null || !versionNames.TryGetValue(name, out string versionName))
                throw new NameNotFoundException(name);
            return new PackageInfo { PackageName = name, VersionName = versionName, Signatures = new Signature[0] };
        }

        /// <summary>
        /// Always null, so no activity resolves for any intent, whereas Android returns the best
        /// matching activity.
        /// </summary>
        public override ResolveInfo ResolveActivity(Intent intent, PackageInfoFlags flags) => null;
    }
}
