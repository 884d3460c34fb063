// The host's core: the device's screen and touch. Start lays out the app-data folder and starts the activity marked
// MainLauncher as Android would; Execute runs one command (tap, type, pick, toggle, answer, back, script, screen, and the
// device's events: push, alarms, wait, swipe, crash, passcode) and
// returns the screen as text: the page in front (title, each visible view with its x:Name, text and state; list rows
// numbered), the dialogs waiting for an answer, and the toasts, snackbars, notifications and intents since the last screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XPlatform = Xamarin.Forms.Platform.Android.Platform;

namespace lordaLix.Host
{
    public sealed partial class Phone
    {
        sealed class Item
        {
            public string Name;
            public string Text;
            public Element Element;
            public ListView List;
            public int Row;
            public Cell Cell;
            public Android.Views.View Native;
        }

        readonly MainLoop loop = new MainLoop();
        readonly List<string> events = new List<string>();
        readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        List<Item> items = new List<Item>();
        DeviceInstrumentation instrumentation;
        Assembly app;

        /// <summary>Everything the app logged through Android's log and unhandled failures, in order.</summary>
        public List<string> Log { get; } = new List<string>();

        public DeviceContext Device { get; private set; }
        public Activity TopActivity => instrumentation?.Top;

        /// <summary>True once the app's process has died (crash): the host ends, a new start runs it again.</summary>
        public bool Stopped { get; private set; }

        /// <summary>Lays out the app-data folder, then starts the MainLauncher activity (from the given assembly), or the
        /// kept shortcut of that number, and waits until the start has settled. Returns the first screen.</summary>
        public string Start(string dataDir, Assembly app = null, int shortcut = 0)
        {
            // The app's temp folder is its cache folder, as on Android (Xamarin.Android points TMPDIR there): the app
            // empties Path.GetTempPath() when it clears its cache, so it must never be the machine's temp folder.
            string cache = Path.Combine(Path.GetFullPath(dataDir), "cache");
            Directory.CreateDirectory(cache);
            Environment.SetEnvironmentVariable("TMPDIR", cache);
            if (Path.GetFullPath(Path.GetTempPath()).TrimEnd('/') != cache)
                throw new InvalidOperationException("The temp folder could not be pointed at the app's cache folder: " + Path.GetTempPath());
            // The app's Personal folder (where it keeps databases of its own) lies in the app-data folder, as on Android;
            // .NET takes it as $HOME/Documents.
            string personal = Path.Combine(Path.GetFullPath(dataDir), "Documents");
            Directory.CreateDirectory(personal);
            Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(dataDir));
            if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) != personal)
                throw new InvalidOperationException("The Personal folder could not be pointed at the app-data folder: " + Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            SynchronizationContext.SetSynchronizationContext(loop);
            // A new start is a new process: no alert of an earlier one is still waiting.
            lock (XPlatform.PendingDialogs)
                XPlatform.PendingDialogs.Clear();
            // ... nor a page of an earlier one subscribed to the app's messages (MessagingCenter).
            if (typeof(MessagingCenter).GetField("_subscriptions", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(MessagingCenter.Instance) is IDictionary subscriptions)
                foreach (IList list in subscriptions.Values)
                    for (int i = list.Count - 1; i >= 0; i--)
                        if ((list[i].GetType().GetProperty("Subscriber")?.GetValue(list[i]) as WeakReference)?.Target is Element)
                            list.RemoveAt(i);
            // An exception that reaches the main thread unhandled goes to the runtime's listeners (the crash reporter).
            loop.Failed += ex => { Fail("E/host: unhandled " + ex); Android.Runtime.AndroidEnvironment.RaiseUnhandled(ex); };
            Android.Util.Log.Written += line => Record(line);
            XPlatform.RendererFailed += (s, ex) => Fail("E/renderer: " + s.GetType().Name + ": " + ex);
            Android.Widget.Toast.Shown += (s, e) => Event("toast: " + ((Android.Widget.Toast)s).Text);
            Google.Android.Material.Snackbar.BaseTransientBottomBar.Shown += (s, e) => Event("snackbar: " + (s as Google.Android.Material.Snackbar.Snackbar)?.Text);
            Android.Webkit.WebView.Evaluated += (s, js) => Event("page script: " + js);
            Android.Print.PrintManager.Printed += (job, pdf, pages) => Event("printed: " + job.Info.Label + ", " + pages + " page(s), " + pdf);
            NotificationManager.Posted += (s, n) => Event("notification " + n.Id + ": " + n.Notification.Title + " - " + n.Notification.Text);
            Dialog.Shown += (s, e) => { if (s is AlertDialog a) lock (dialogs) dialogs.Add(a); else Event("dialog: " + ((Dialog)s).Title); };
            Dialog.Dismissed += (s, e) => { lock (dialogs) dialogs.Remove(s as AlertDialog); };

            // The device's global settings as a phone ships them: date and time set automatically.
            Android.Provider.Settings.Global.Values.TryAdd(Android.Provider.Settings.Global.AutoTime, "1");
            // The device's ANDROID_ID: 64 random bits made at its first start, kept with its data.
            string androidId = Path.Combine(Path.GetFullPath(dataDir), "android_id");
            if (!File.Exists(androidId))
                File.WriteAllText(androidId, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
            Android.Provider.Settings.Secure.Values[Android.Provider.Settings.Secure.AndroidId] = File.ReadAllText(androidId);
            instrumentation = new DeviceInstrumentation(loop);
            instrumentation.ExternalIntent += i => Event("intent: " + i?.Action + " " + i?.Data + " " + i?.Type + Inner(i));
            Instrumentation.Current = instrumentation;
            Device = new DeviceContext(dataDir, instrumentation);
            instrumentation.Device = Device;
            Xamarin.Essentials.FileSystem.AppDataDirectory = Device.FilesDir.AbsolutePath;
            var application = new Android.App.Application();
            instrumentation.Attach(application, Device);
            Device.Application = application;
            Android.App.Application.Context = application;
            instrumentation.CallApplicationOnCreate(application);

            app = this.app = app ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "lordaLix.Droid") ?? Assembly.Load("lordaLix.Droid");
            Type launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            intent.SetClass(application, launcher);
            intent.AddFlags(ActivityFlags.NewTask);
            if (shortcut > 0)
            {
                // Started from a shortcut the launcher kept from an earlier run, not from the app's icon.
                var kept = ((Android.Content.PM.ShortcutManager)Device.GetSystemService(Context.ShortcutService)).DynamicShortcuts;
                if (shortcut > kept.Count)
                    throw new ArgumentException("no shortcut " + shortcut + " (" + kept.Count + " kept)");
                intent = new Intent(kept[shortcut - 1].Intent);
                intent.AddFlags(ActivityFlags.NewTask);
            }
            application.StartActivity(intent);
            loop.Settle(1000, 60000);
            return Screen();
        }

        void Record(string line)
        {
            lock (Log)
                Log.Add(line);
        }

        void Fail(string line)
        {
            Console.Error.WriteLine(line);
            Record(line);
        }

        void Event(string line)
        {
            lock (events)
                events.Add(line);
        }

        /// <summary>Runs one command line and returns the screen after it has settled (or the reason it could not run).</summary>
        public string Execute(string line)
        {
            string[] parts = (line ?? string.Empty).Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return string.Empty;
            string verb = parts[0].ToLowerInvariant();
            string rest = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            string error = null;
            Screen(false);
            try
            {
                switch (verb)
                {
                    case "screen": break;
                    case "tap": error = Tap(rest); break;
                    case "type": error = Type(rest); break;
                    case "pick": error = Pick(rest); break;
                    case "toggle": error = Toggle(rest); break;
                    case "answer": error = Answer(rest); break;
                    case "back": error = Back(); break;
                    case "script": error = Script(rest); break;
                    case "exec": error = Exec(rest); break;
                    case "menu": error = Menu(); break;
                    case "network": error = Network(rest); break;
                    case "gps": error = Gps(rest); break;
                    case "fix": error = Fix(rest); break;
                    case "push": error = Push(rest); break;
                    case "alarms": error = Alarms(); break;
                    case "wait": error = int.TryParse(rest, out int seconds) ? Alarms(seconds) : "wait <seconds>"; break;
                    case "swipe": instrumentation.RemoveTask(); lock (dialogs) dialogs.Clear(); break;
                    case "crash": error = Crash(); break;
                    case "passcode": error = instrumentation.AnswerCredential(rest.Equals("ok", StringComparison.OrdinalIgnoreCase)) ? null : "no passcode screen is waiting"; break;
                    case "scan": error = Scan(rest); break;
                    case "pickfile": error = PickFile(rest); break;
                    case "nfc": error = Nfc(rest); break;
                    case "draw": error = Draw(rest); break;
                    case "shortcut": error = Shortcut(rest); break;
                    case "link": error = Link(rest); break;
                    default: error = "unknown command: " + verb + " (tap, type, pick, toggle, answer, back, script, exec, menu, network, gps, fix, push, alarms, wait, swipe, crash, passcode, scan, pickfile, nfc, draw, shortcut, link, screen, quit)"; break;
                }
            }
            catch (Exception ex)
            {
                Fail("E/host: " + line + ": " + ex);
                error = ex.GetType().Name + ": " + ex.Message;
            }
            loop.Settle();
            return (error != null ? "! " + error + "\n" : string.Empty) + Screen();
        }

        Item Find(string token)
        {
            Item found = items.FirstOrDefault(i => i.Name != null && string.Equals(i.Name, token, StringComparison.OrdinalIgnoreCase));
            found ??= items.FirstOrDefault(i => i.Text != null && string.Equals(i.Text, token, StringComparison.OrdinalIgnoreCase));
            return found;
        }

        string Tap(string token)
        {
            if (token.StartsWith("notification ", StringComparison.OrdinalIgnoreCase))
                return TapNotification(token.Substring(13).Trim());
            int colon = token.IndexOf(':');
            if (colon > 0 && int.TryParse(token.Substring(0, colon), out int row))
            {
                Item r = items.FirstOrDefault(i => i.Cell != null && i.Row == row);
                string name = token.Substring(colon + 1).Trim();
                MenuItem action = r?.Cell.ContextActions.FirstOrDefault(m => string.Equals(m.Text, name, StringComparison.OrdinalIgnoreCase));
                if (action != null)
                {
                    ((IMenuItemController)action).Activate();
                    return null;
                }
                // A named view inside the row (its own tap recogniser, e.g. a star), not the row itself.
                Item inRow = r == null ? null : items.FirstOrDefault(i => i.Cell == r.Cell && i != r && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
                if (inRow == null)
                    return "no row action or view " + token;
                return TapGesture(inRow.Element, token);
            }
            Item item = Find(token);
            if (item == null)
                return "nothing named or showing " + token;
            if (item.Native != null)
                return item.Native.PerformClick() ? null : token + " does not respond to a tap";
            switch (item.Element)
            {
                case Button b: ((IButtonController)b).SendClicked(); return null;
                case ImageButton ib: ((IButtonController)ib).SendClicked(); return null;
                case MenuItem m: ((IMenuItemController)m).Activate(); return null;
                case Switch s: s.IsToggled = !s.IsToggled; return null;
                case CheckBox c: c.IsChecked = !c.IsChecked; return null;
            }
            if (item.Cell != null)
                return Pick(item.Row.ToString());
            return TapGesture(item.Element, token);
        }

        /// <summary>Taps the view's own tap recogniser, or that of the nearest view around it that has one.</summary>
        static string TapGesture(Element element, string token)
        {
            for (Element e = element; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return null;
                }
            }
            return token + " does not respond to a tap";
        }

        string Type(string rest)
        {
            string[] p = rest.Split(' ', 2);
            MethodInfo answer = instrumentation.Top?.GetType().GetMethod("Answer", new[] { typeof(string), typeof(string) });
            if (answer != null && !(instrumentation.Top is Xamarin.Forms.Platform.Android.FormsAppCompatActivity))
            {
                // A page of the activity in front (the sign-in screen) that waits for the user's answer.
                answer.Invoke(instrumentation.Top, new object[] { p[0], p.Length > 1 ? p[1] : string.Empty });
                return null;
            }
            Item item = Find(p[0]);
            string text = p.Length > 1 ? p[1] : string.Empty;
            switch (item?.Element)
            {
                case InputView input: input.Text = text; return null;
                default: return "no entry named " + p[0];
            }
        }

        string Pick(string rest)
        {
            string[] p = rest.Split(' ', 2);
            Item named = Find(p[0]);
            if (named?.Element is Picker picker && p.Length > 1)
            {
                int index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, p[1], StringComparison.OrdinalIgnoreCase)));
                if (index < 0)
                    return "no item " + p[1] + " in " + p[0];
                picker.SelectedIndex = index;
                return null;
            }
            ListView list = named?.Element as ListView;
            string rowText = list != null ? (p.Length > 1 ? p[1] : "1") : rest;
            Item row = int.TryParse(rowText, out int n)
                ? items.FirstOrDefault(i => i.Cell != null && i.Row == n && (list == null || i.List == list))
                : items.FirstOrDefault(i => i.Cell != null && i.Text != null && string.Equals(i.Text, rowText, StringComparison.OrdinalIgnoreCase));
            if (row == null)
                return "no row " + rest;
            row.List.NotifyRowTapped(row.Row - 1, row.Cell);
            return null;
        }

        string Toggle(string token)
        {
            switch (Find(token)?.Element)
            {
                case Switch s: s.IsToggled = !s.IsToggled; return null;
                case CheckBox c: c.IsChecked = !c.IsChecked; return null;
                default: return "no switch named " + token;
            }
        }

        string Answer(string text)
        {
            Xamarin.Forms.Platform.Android.PendingDialog pending;
            lock (XPlatform.PendingDialogs)
                pending = XPlatform.PendingDialogs.FirstOrDefault();
            if (pending != null)
                return pending.Answer(text) ? null : "no button " + text + " (" + string.Join(", ", pending.Buttons) + ")";
            AlertDialog dialog;
            lock (dialogs)
                dialog = dialogs.FirstOrDefault();
            if (dialog == null)
                return "no dialog is waiting";
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Value, text, StringComparison.OrdinalIgnoreCase));
            if (button.Value == null)
                return "no button " + text + " (" + string.Join(", ", dialog.Buttons.Select(b => b.Value)) + ")";
            dialog.Click(button.Key);
            return null;
        }

        string Back()
        {
            // The document picker in front: the user backs out of it.
            if (instrumentation.AnswerPick(null))
                return null;
            Activity top = instrumentation.Top;
            if (top == null)
                return "no activity is showing";
            // The back key, pressed and released: the window's views get it first, then the activity (OnBackPressed).
            top.DispatchKeyEvent(new Android.Views.KeyEvent(Android.Views.KeyEventActions.Down, Android.Views.Keycode.Back));
            top.DispatchKeyEvent(new Android.Views.KeyEvent(Android.Views.KeyEventActions.Up, Android.Views.Keycode.Back));
            return null;
        }

        /// <summary>Opens the side menu of the page in front (the swipe from the screen's edge): the flyout of its
        /// master-detail page.</summary>
        string Menu()
        {
            for (Element e = Current(); e != null; e = e.Parent)
            {
                switch (e)
                {
#pragma warning disable CS0618
                    case MasterDetailPage md: md.IsPresented = true; return null;
#pragma warning restore CS0618
                    case FlyoutPage f: f.IsPresented = true; return null;
                }
            }
            return "the page in front has no side menu";
        }

        /// <summary>The launcher's long press on the app icon: without a number it lists the app's dynamic shortcuts; with
        /// one it starts that shortcut's intent as the launcher does (a new task).</summary>
        string Shortcut(string rest)
        {
            var shortcuts = ((Android.Content.PM.ShortcutManager)Device.GetSystemService(Context.ShortcutService)).DynamicShortcuts;
            if (string.IsNullOrEmpty(rest))
            {
                for (int i = 0; i < shortcuts.Count; i++)
                    Event("shortcut " + (i + 1) + ": " + shortcuts[i].ShortLabel + " -> " + shortcuts[i].Intent?.Action + " " + shortcuts[i].Intent?.Data);
                if (shortcuts.Count == 0)
                    Event("no shortcuts");
                return null;
            }
            if (!int.TryParse(rest, out int n) || n < 1 || n > shortcuts.Count)
                return "no shortcut " + rest + " (" + shortcuts.Count + " published)";
            var intent = new Intent(shortcuts[n - 1].Intent);
            intent.AddFlags(ActivityFlags.NewTask);
            Device.StartActivity(intent);
            return null;
        }

        /// <summary>A link opened in the device's browser: Android starts the activity whose browsable VIEW filter takes the
        /// link's scheme, with the link, in a new task.</summary>
        string Link(string uri)
        {
            string scheme = uri.Split(':')[0];
            Type target = app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionView)
                && (f.Categories?.Contains(Intent.CategoryBrowsable) ?? false) && f.DataScheme == scheme));
            if (target == null)
                return "no activity opens " + scheme + " links";
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri), Device, target);
            intent.AddFlags(ActivityFlags.NewTask);
            Device.StartActivity(intent);
            return null;
        }

        /// <summary>Turns the device's network off or on (the setting LORDALIX_NETWORK) and broadcasts CONNECTIVITY_CHANGE, as Android does.</summary>
        string Network(string state)
        {
            if (state != "off" && state != "on")
                return "network off|on";
            Environment.SetEnvironmentVariable("LORDALIX_NETWORK", state == "off" ? "none" : "wifi");
            Device.SendBroadcast(new Intent(Android.Net.ConnectivityManager.ConnectivityAction));
            return null;
        }

        /// <summary>Turns the device's GPS off or on (the setting LORDALIX_GPS) and broadcasts PROVIDERS_CHANGED, as Android does.</summary>
        string Gps(string state)
        {
            if (state != "off" && state != "on")
                return "gps off|on";
            Environment.SetEnvironmentVariable("LORDALIX_GPS", state);
            Device.SendBroadcast(new Intent(Android.Locations.LocationManager.ProvidersChangedAction));
            return null;
        }

        /// <summary>A new GPS fix (the setting LORDALIX_GPS_FIX): it reaches the location listeners, the fused provider's
        /// callbacks and the geofences at once.</summary>
        string Fix(string rest)
        {
            string[] p = rest.Replace(" ", "").Split(',');
            if (p.Length < 2 || p.Length > 3 || !p.All(v => double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)))
                return "fix <lat>,<lon>[,<accuracy>]";
            Environment.SetEnvironmentVariable("LORDALIX_GPS_FIX", string.Join(",", p));
            Android.Locations.Location fix = Android.Locations.LocationManager.HostFix();
            if (fix == null)
                return "the GPS is off";
            ((Android.Locations.LocationManager)Device.GetSystemService(Context.LocationService)).Deliver(fix);
            Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(Device).Deliver(fix);
            Geofence.Plugin.CrossGeofence.ReportLocation(fix.Latitude, fix.Longitude);
            return null;
        }

        /// <summary>A push message arrives: Android starts the app's service that filters Firebase's MESSAGING_EVENT with the
        /// message's data keys as extras (a value that is not a string is passed as its JSON text).</summary>
        string Push(string json)
        {
            Type service = app.GetTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            if (service == null)
                return "the app has no messaging service";
            var intent = new Intent("com.google.firebase.MESSAGING_EVENT");
            intent.SetClass(Device, service);
            using (var doc = System.Text.Json.JsonDocument.Parse(json))
                foreach (var p in doc.RootElement.EnumerateObject())
                    intent.PutExtra(p.Name, p.Value.ValueKind == System.Text.Json.JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
            Device.StartService(intent);
            return null;
        }

        /// <summary>Taps a posted notification: its content intent is sent (and an auto-cancel notification removed).</summary>
        string TapNotification(string id)
        {
            var manager = (NotificationManager)Device.GetSystemService(Context.NotificationService);
            if (!int.TryParse(id, out int n) || !manager.ActiveNotifications.TryGetValue(n, out Notification notification))
                return "no notification " + id + " (showing: " + string.Join(", ", manager.ActiveNotifications.Keys) + ")";
            if (notification.ContentIntent == null)
                return "notification " + id + " opens nothing";
            if (notification.AutoCancel)
                manager.Cancel(n);
            notification.ContentIntent.Send();
            return null;
        }

        /// <summary>Fires the alarms due now, or within the given seconds (the device left waiting that long), through their
        /// PendingIntent; lists those still waiting.</summary>
        string Alarms(int seconds = 0)
        {
            var alarms = (AlarmManager)Device.GetSystemService(Context.AlarmService);
            long now = Java.Lang.JavaSystem.CurrentTimeMillis() + seconds * 1000L;
            foreach (var alarm in alarms.Alarms.Where(a => a.TriggerAtMillis <= now).ToList())
            {
                alarms.Alarms.Remove(alarm);
                Event("alarm fired: " + Describe(alarm.Operation));
                alarm.Operation.Send();
            }
            foreach (var alarm in alarms.Alarms)
                Event("alarm in " + (alarm.TriggerAtMillis - now) / 1000 + " s: " + Describe(alarm.Operation));
            return null;
        }

        static string Describe(PendingIntent operation)
            => (operation.Intent.ComponentType?.Name ?? operation.Intent.Action) + (operation.Intent.GetStringExtra("title") is string t ? " \"" + t + "\"" : "");

        /// <summary>The app fails as a crash would: an exception thrown on the main thread, then the process is gone.</summary>
        string Crash()
        {
            loop.Post(() => throw new Java.Lang.RuntimeException("crash (host command)"));
            loop.Settle();
            instrumentation.Kill();
            lock (dialogs)
                dialogs.Clear();
            Stopped = true;
            Event("the app crashed and stopped");
            return null;
        }

        /// <summary>Plays a page script message to the web view on the screen (its OnMessageReceived, as the JS bridge does).</summary>
        string Script(string json)
        {
            foreach (Item item in items)
            {
                MethodInfo receive = item.Element?.GetType().GetMethod("OnMessageReceived", new[] { typeof(string) });
                if (receive != null)
                {
                    receive.Invoke(item.Element, new object[] { json });
                    return null;
                }
            }
            return "no web view on the screen";
        }

        /// <summary>Calls the synchronous bridge (exec) of the web view on the screen as the page's script would, on a
        /// thread of its own while the main thread goes on; shows what it returns.</summary>
        string Exec(string rest)
        {
            string[] p = rest.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length < 3)
                return "exec <service> <action> <callbackId> [<args>]";
            foreach (Item item in items)
            {
                var web = NativeWebView(item.Element);
                foreach (Java.Lang.Object bridge in web?.JavascriptInterfaces.Values ?? Enumerable.Empty<Java.Lang.Object>())
                {
                    MethodInfo exec = bridge.GetType().GetMethod("exec");
                    if (exec == null)
                        continue;
                    var call = System.Threading.Tasks.Task.Run(() => (string)exec.Invoke(bridge, new object[] { 0, p[0], p[1], p[2], p.Length > 3 ? p[3] : string.Empty }));
                    var until = DateTime.UtcNow.AddSeconds(30);
                    while (!call.Wait(20) && DateTime.UtcNow < until)
                        loop.Settle(20, 200);
                    if (!call.IsCompleted)
                        return "exec did not answer";
                    Event("exec returned: " + call.Result);
                    return null;
                }
            }
            return "no web view with a bridge on the screen";
        }

        /// <summary>The native web view of a custom web view's renderer, or null.</summary>
        static Android.Webkit.WebView NativeWebView(Element element)
        {
            object renderer = element is VisualElement ve ? XPlatform.GetRenderer(ve) : null;
            return renderer?.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(f => f.GetValue(renderer)).OfType<Android.Webkit.WebView>().FirstOrDefault();
        }

        /// <summary>The screen as text. With consume false only the view list is refreshed (nothing returned).</summary>
        public string Screen(bool consume = true)
        {
            var sb = new StringBuilder();
            var found = new List<Item>();
            Activity top = instrumentation?.Top;
            Page page = top == null ? null : Current();
            if (top != null && !(top is Xamarin.Forms.Platform.Android.FormsAppCompatActivity) && top.Title != null)
            {
                // An activity of its own (not the Forms one), e.g. the sign-in screen: its title, and whether it waits for an answer.
                sb.AppendLine("== " + top.Title + " [" + top.GetType().Name + "] ==");
                if (top.GetType().GetMethod("Answer", new[] { typeof(string), typeof(string) }) != null)
                    sb.AppendLine("  (the page waits for an answer: type <field> <value>, or back)");
                page = null;
            }
            else if (page == null)
                sb.AppendLine(instrumentation?.Top == null ? "(no activity; the app is closed)" : "(" + instrumentation.Top.GetType().Name + ": no Forms page)");
            else if (page != null)
            {
                XPlatform.Enable(page);
                sb.AppendLine("== " + (string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ") + "[" + page.GetType().Name + "] ==");
                Names names = new Names(page);
                foreach (var t in page.ToolbarItems)
                    Add(sb, found, 1, new Item { Element = t, Text = t.Text }, "toolbar " + Q(t.Text));
                Walk(sb, found, names, page, 1);
            }
            items = found;
            if (!consume)
                return null;
            lock (XPlatform.PendingDialogs)
                foreach (var d in XPlatform.PendingDialogs)
                    sb.AppendLine("<" + d.Kind + "> " + Q(d.Title) + (d.Message != null ? " " + Q(d.Message) : "") + "  answer: " + string.Join(" | ", d.Buttons));
            lock (dialogs)
                foreach (var d in dialogs)
                    sb.AppendLine("<dialog> " + Q(d.Title) + " " + Q(d.Message) + "  answer: " + string.Join(" | ", d.Buttons.Select(b => b.Value)));
            lock (events)
            {
                foreach (string e in events)
                    sb.AppendLine("(" + e + ")");
                events.Clear();
            }
            return sb.ToString();
        }

        Page Current()
        {
            Page page = Xamarin.Forms.Platform.Android.Platform.Top(Xamarin.Forms.Application.Current);
            while (true)
            {
                switch (page)
                {
#pragma warning disable CS0618
                    case MasterDetailPage md: page = md.IsPresented ? md.Master : md.Detail; continue;
#pragma warning restore CS0618
                    case FlyoutPage f: page = f.IsPresented ? f.Flyout : f.Detail; continue;
                    case NavigationPage n: page = n.CurrentPage; continue;
                    case TabbedPage t: page = t.CurrentPage; continue;
                }
                return page;
            }
        }

        static string Q(string s) => s == null ? "\"\"" : "\"" + s.Replace("\n", "\\n") + "\"";

        static void Add(StringBuilder sb, List<Item> found, int depth, Item item, string description)
        {
            found.Add(item);
            sb.Append(' ', depth * 2).AppendLine(description);
        }

        void Walk(StringBuilder sb, List<Item> found, Names names, Element element, int depth, ListView list = null, int row = 0, Cell cell = null)
        {
            var children = element is ViewCell vc ? new Element[] { vc.View }.Where(c => c != null) : ((IElementController)element).LogicalChildren;
            foreach (Element child in children.ToList())
            {
                if (child is VisualElement ve && !ve.IsVisible)
                    continue;
                if (child is VisualElement v)
                    XPlatform.Enable(v);
                string name = names.Of(child) ?? (child as VisualElement)?.AutomationId;
                string label = name != null ? "[" + name + "] " : "";
                var item = new Item { Name = name, Element = child, List = list, Row = row, Cell = cell };
                switch (child)
                {
                    case Label l:
                        item.Text = Icon(l.Text);
                        Add(sb, found, depth, item, label + "label " + Q(item.Text) + Tappable(l));
                        break;
                    case Entry en:
                        item.Text = en.Text;
                        Add(sb, found, depth, item, label + "entry " + Q(en.Text) + (string.IsNullOrEmpty(en.Placeholder) ? "" : " placeholder " + Q(en.Placeholder)) + (en.IsEnabled ? "" : " disabled"));
                        break;
                    case Editor ed:
                        item.Text = ed.Text;
                        Add(sb, found, depth, item, label + "editor " + Q(ed.Text));
                        break;
                    case Button b:
                        item.Text = b.Text;
                        Add(sb, found, depth, item, label + "button " + Q(b.Text) + (b.IsEnabled ? "" : " disabled"));
                        break;
                    case Switch s:
                        Add(sb, found, depth, item, label + "switch " + (s.IsToggled ? "on" : "off"));
                        break;
                    case CheckBox c:
                        Add(sb, found, depth, item, label + "checkbox " + (c.IsChecked ? "checked" : "unchecked"));
                        break;
                    case Picker p:
                        item.Text = p.SelectedItem?.ToString();
                        Add(sb, found, depth, item, label + "picker " + Q(item.Text) + " of " + string.Join("|", p.Items));
                        break;
                    case ActivityIndicator a:
                        if (a.IsRunning)
                            Add(sb, found, depth, item, label + "busy");
                        break;
                    case ListView lv:
                        var cells = lv.TemplatedItems.Cast<Cell>().ToList();
                        Add(sb, found, depth, item, label + "list, " + cells.Count + " rows");
                        for (int i = 0; i < cells.Count; i++)
                        {
                            var rowItem = new Item { Element = cells[i], List = lv, Row = i + 1, Cell = cells[i] };
                            var rowSb = new StringBuilder();
                            var rowFound = new List<Item>();
                            Walk(rowSb, rowFound, new Names(cells[i]), cells[i], 0, lv, i + 1, cells[i]);
                            rowItem.Text = rowFound.Select(f => f.Text).FirstOrDefault(t => !string.IsNullOrEmpty(t));
                            string actions = cells[i].ContextActions.Count == 0 ? "" : "  {" + string.Join("|", cells[i].ContextActions.Select(m => m.Text).Distinct()) + "}";
                            Add(sb, found, depth + 1, rowItem, (i + 1) + ". " + string.Join("  ", rowSb.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim())) + actions);
                            found.AddRange(rowFound);
                        }
                        break;
                    case Image img:
                        Add(sb, found, depth, item, label + "image " + Q((img.Source as FileImageSource)?.File));
                        break;
                    case WebView w:
                        Add(sb, found, depth, item, label + "web view " + Q((w.Source as UrlWebViewSource)?.Url ?? (w.Source != null ? "(html)" : null)));
                        break;
                    case Page:
                        break;
                    case View web when web.GetType().GetProperty("Source")?.PropertyType == typeof(string):
                        // A custom web view (the app's own, with its renderer): the address it is asked to load, and
                        // whether its native view shows that page (a page the app's client refused is blank).
                        item.Text = (string)web.GetType().GetProperty("Source").GetValue(web);
                        var native = NativeWebView(web);
                        Add(sb, found, depth, item, label + "web view " + Q(item.Text) + (native?.Url != null && !native.Loaded ? " (not loaded)" : ""));
                        break;
                    default:
                        if (child is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && !(child is Layout))
                            Add(sb, found, depth, item, label + child.GetType().Name + " (tap)");
                        else if (child is View && !(child is Layout) && ((IElementController)child).LogicalChildren.Count == 0)
                        {
                            Add(sb, found, depth, item, label + child.GetType().Name);
                            NativeButtons(sb, found, (View)child, depth + 1);
                        }
                        else if (name != null)
                            found.Add(item);
                        Walk(sb, found, names, child, depth, list, row, cell);
                        break;
                }
            }
        }

        static string Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";

        static Dictionary<string, string> glyphs;

        /// <summary>An icon-font glyph (private use area) is shown by its name in the app's FontAwesomeHelper.</summary>
        static string Icon(string text)
        {
            if (string.IsNullOrEmpty(text) || text.Length > 2 || text[0] < '\uE000' || text[0] > '\uF8FF')
                return text;
            if (glyphs == null)
            {
                glyphs = new Dictionary<string, string>();
                foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } }).Where(t => t.Name == "FontAwesomeHelper"))
                    foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(string)))
                        glyphs.TryAdd((string)f.GetValue(null) ?? "", f.Name);
            }
            return glyphs.TryGetValue(text, out string name) ? "icon:" + name : "icon:U+" + ((int)text[0]).ToString("X4");
        }

        /// <summary>The x:Name of elements: the fields XAML generates on the page or cell class.</summary>
        sealed class Names
        {
            readonly Dictionary<Element, string> map = new Dictionary<Element, string>();

            public Names(Element owner)
            {
                for (System.Type t = owner.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(owner) is Element e && !map.ContainsKey(e))
                            map[e] = f.Name;
            }

            public string Of(Element e) => map.TryGetValue(e, out string n) ? n : null;
        }
    }
}
