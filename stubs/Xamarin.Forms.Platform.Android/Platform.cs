// Stand-in for Xamarin.Forms.Platform.Android: the Android platform of Xamarin.Forms run headless. Platform services
// (main thread, timers, ticker, assemblies), system resources, the Properties store (a file under the app-data folder),
// alerts/action sheets/prompts handed to the device's screen, Appearing/Disappearing raised on navigation, and each
// element's registered renderer ([assembly: ExportRenderer]) created so that the app's renderers run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A Forms dialog waiting for the user's answer (alert, action sheet or prompt).</summary>
    public sealed class PendingDialog
    {
        internal Action<string> answer;

        public string Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public IList<string> Buttons { get; internal set; }

        /// <summary>Answers with a button's text (a prompt: "OK text" or "Cancel"). False if the text is no button.</summary>
        public bool Answer(string text) { try { answer(text); return true; } catch (ArgumentException) { return false; } }
    }

    public static class Platform
    {
        static readonly Dictionary<Type, Type> renderers = new Dictionary<Type, Type>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> created = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly ConditionalWeakTable<Element, object> wired = new ConditionalWeakTable<Element, object>();
        static readonly object subscriber = new object();
        static readonly HashSet<Type> registered = new HashSet<Type>();
        static bool subscribed;

        /// <summary>The dialogs waiting for an answer, oldest first (the host shows and answers them).</summary>
        public static List<PendingDialog> PendingDialogs { get; } = new List<PendingDialog>();

        /// <summary>Renderer failures (as on a device, where they would end the app); the host prints them.</summary>
        public static event EventHandler<Exception> RendererFailed;

        internal static AContext Context { get; set; }

        internal static void Init(AContext context)
        {
            Context = context;
            Device.PlatformServices = new AndroidPlatformServices(SynchronizationContext.Current);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(Array.Empty<string>());
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, FileDeserializer>();
            renderers.Clear();
            var register = typeof(DependencyService).GetMethods().First(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 0);
            foreach (Assembly assembly in Device.GetAssemblies())
            {
                // DependencyService scans the assemblies only once, on its first use; the app's [assembly: Dependency]
                // types are registered here so that they are found even when that scan ran before the app was loaded.
                foreach (var data in assembly.GetCustomAttributesData().Where(d => d.AttributeType == typeof(DependencyAttribute)))
                    if (data.ConstructorArguments.Count > 0 && data.ConstructorArguments[0].Value is Type implementor && registered.Add(implementor))
                        register.MakeGenericMethod(implementor).Invoke(null, null);
                object[] attributes;
                try { attributes = assembly.GetCustomAttributes(typeof(ExportRendererAttribute), false); }
                catch (Exception) { continue; }
                foreach (ExportRendererAttribute a in attributes)
                    renderers[a.ElementType] = a.RendererType;
            }
            if (subscribed)
                return;
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) => Add(new PendingDialog
            {
                Kind = "alert", Title = a.Title, Message = a.Message, Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList(),
                answer = t => a.SetResult(Is(t, a.Accept) ? true : Is(t, a.Cancel) ? false : throw new ArgumentException(t)),
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (p, a) =>
            {
                var buttons = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToList();
                Add(new PendingDialog
                {
                    Kind = "action sheet", Title = a.Title, Buttons = buttons,
                    answer = t => a.SetResult(buttons.FirstOrDefault(b => Is(t, b)) ?? throw new ArgumentException(t)),
                });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (p, a) => Add(new PendingDialog
            {
                Kind = "prompt", Title = a.Title, Message = a.Message, Buttons = new[] { a.Accept + " <text>", a.Cancel },
                answer = t => a.SetResult(Is(t, a.Cancel) ? null
                    : t != null && t.StartsWith(a.Accept, StringComparison.OrdinalIgnoreCase) ? t.Substring(a.Accept.Length).Trim()
                    : throw new ArgumentException(t)),
            }));
        }

        static bool Is(string text, string button) => button != null && string.Equals(text?.Trim(), button.Trim(), StringComparison.OrdinalIgnoreCase);

        static void Add(PendingDialog dialog)
        {
            var inner = dialog.answer;
            dialog.answer = t => { inner(t); lock (PendingDialogs) PendingDialogs.Remove(dialog); };
            lock (PendingDialogs)
                PendingDialogs.Add(dialog);
        }

        /// <summary>Loads the application: wires it and its pages (each element gets its renderer) as the Android platform
        /// does; it starts with its activity's OnStart, and its main page appears once shown (Show).</summary>
        internal static void Start(Application application)
        {
            Application.Current = application;
            shown = null;
            Wire(application);
            // A pushed modal page appears once its renderers exist (attached to the window).
            application.ModalPushed += (s, e) => { Below(application, e.Modal)?.SendDisappearing(); EnableAll(e.Modal); e.Modal.SendAppearing(); };
            application.ModalPopped += (s, e) => { e.Modal.SendDisappearing(); Top(application)?.SendAppearing(); };
            application.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) application.MainPage?.SendDisappearing(); };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage) || application.MainPage == null)
                    return;
                // A new main page is shown as a whole: each of its elements gets its renderer, and the page itself
                // (also when another page of it is in front) shows the alerts and sheets raised on it.
                EnableAll(application.MainPage);
                if (shown == application)
                    application.MainPage.SendAppearing();
            };
        }

        static Application shown;

        /// <summary>The activity's window shows the application's main page (its renderers attached): the page appears.</summary>
        internal static void Show(Application application)
        {
            shown = application;
            application.MainPage?.SendAppearing();
        }

        /// <summary>The page in front: the top modal page, else the main page.</summary>
        public static Page Top(Application application)
        {
            var modals = application?.MainPage?.Navigation.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : application?.MainPage;
        }

        static Page Below(Application application, Page modal)
        {
            var modals = application.MainPage?.Navigation.ModalStack.Where(p => p != modal).ToList();
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
        }

        static void Wire(Element root)
        {
            root.DescendantAdded += (s, e) => Enable(e.Element);
            EnableAll(root);
        }

        static void EnableAll(Element root)
        {
            Enable(root);
            foreach (Element d in root.Descendants())
                Enable(d);
        }

        /// <summary>Marks the element as shown on the platform (else DisplayAlert never sends) and gives it its renderer.</summary>
        public static void Enable(Element element)
        {
            if (element is VisualElement ve)
            {
                ve.IsPlatformEnabled = true;
                GetRenderer(ve);
            }
            if (wired.TryGetValue(element, out _))
                return;
            wired.Add(element, null);
            if (element is NavigationPage np)
            {
                var nav = (INavigationPageController)np;
                nav.PushRequested += (s, e) => { (nav.Pages.Reverse().Skip(1).FirstOrDefault())?.SendDisappearing(); e.Page.SendAppearing(); };
                nav.PopRequested += (s, e) => { e.Page.SendDisappearing(); nav.Pages.Reverse().Skip(1).FirstOrDefault()?.SendAppearing(); };
            }
        }

        /// <summary>The element's renderer, created (with OnElementChanged run) on first request if one is registered.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            if (element == null)
                return null;
            if (created.TryGetValue(element, out var renderer))
                return renderer;
            Type handler = null;
            for (Type t = element.GetType(); t != null && handler == null; t = t.BaseType)
                renderers.TryGetValue(t, out handler);
            if (handler == null)
                return null;
            created.Add(element, null);
            try
            {
                var ctor = handler.GetConstructor(new[] { typeof(AContext) });
                renderer = (IVisualElementRenderer)(ctor != null ? ctor.Invoke(new object[] { Context }) : Activator.CreateInstance(handler));
                created.AddOrUpdate(element, renderer);
                renderer.SetElement(element);
                // There is no Forms layout here: the renderer's view is laid out over the whole screen.
                var screen = Context?.Resources?.DisplayMetrics;
                if (screen != null)
                    renderer.View?.Layout(0, 0, screen.WidthPixels, screen.HeightPixels);
            }
            catch (Exception ex)
            {
                RendererFailed?.Invoke(element, ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
            }
            return renderer;
        }

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, AContext context) => GetRenderer(element);

        /// <summary>On Android the master-detail page's renderer is a DrawerLayout in the window: while its drawer (the
        /// flyout of the page in front) is open it takes the back key before the activity, and closes the drawer when the
        /// key is released.</summary>
        internal static bool DrawerTakesKey(Application application, global::Android.Views.KeyEvent e)
        {
            if (e.KeyCode != global::Android.Views.Keycode.Back)
                return false;
            bool up = e.Action == global::Android.Views.KeyEventActions.Up;
            switch (Top(application))
            {
#pragma warning disable CS0618
                case MasterDetailPage md when md.IsPresented: if (up) md.IsPresented = false; return true;
#pragma warning restore CS0618
                case FlyoutPage f when f.IsPresented: if (up) f.IsPresented = false; return true;
            }
            return false;
        }

        internal static bool SendBackButtonPressed(Application application)
        {
            Page top = Top(application);
            return top != null && top.SendBackButtonPressed();
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties in a file under the app-data folder (DataContractSerializer, as on Android).</summary>
        sealed class FileDeserializer : IDeserializer
        {
            static string PathOf()
            {
                string dir = Context?.ApplicationContext?.FilesDir?.AbsolutePath ?? Path.GetTempPath();
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, "PropertyStore.forms");
            }

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                string path = PathOf();
                if (!File.Exists(path))
                    return Task.FromResult<IDictionary<string, object>>(null);
                try
                {
                    using (var stream = File.OpenRead(path))
                        return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
                }
                catch (SerializationException)
                {
                    return Task.FromResult<IDictionary<string, object>>(null);
                }
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                var ms = new MemoryStream();
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(ms, new Dictionary<string, object>(properties));
                File.WriteAllBytes(PathOf(), ms.ToArray());
                return Task.CompletedTask;
            }
        }

        sealed class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class AndroidTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        /// <summary>The platform services; the main thread is the synchronisation context current at Forms.Init (inline without one).</summary>
        sealed class AndroidPlatformServices : IPlatformServices
        {
            readonly SynchronizationContext main;
            readonly int mainThread = Environment.CurrentManagedThreadId;

            public AndroidPlatformServices(SynchronizationContext main)
            {
                this.main = main;
            }

            public bool IsInvokeRequired => main != null && Environment.CurrentManagedThreadId != mainThread;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                if (main == null)
                    action();
                else
                    main.Post(_ => action(), null);
            }

            public Ticker CreateTicker() => new AndroidTicker();

            /// <summary>The loaded assemblies, after loading every app-folder DLL that references Xamarin.Forms.Core (so
            /// DependencyService and the renderer map find the app's [assembly: Dependency]/[ExportRenderer] types).</summary>
            public Assembly[] GetAssemblies()
            {
                var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
                foreach (string file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try
                    {
                        if (!loaded.Contains(Path.GetFileNameWithoutExtension(file)) && ReferencesForms(file))
                            Assembly.Load(AssemblyName.GetAssemblyName(file));
                    }
                    catch (Exception)
                    {
                    }
                }
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            static bool ReferencesForms(string file)
            {
                using (var pe = new PEReader(File.OpenRead(file)))
                {
                    if (!pe.HasMetadata)
                        return false;
                    var md = pe.GetMetadataReader();
                    return md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == "Xamarin.Forms.Core");
                }
            }

            public string GetHash(string input) => Hex(SHA1.HashData(Encoding.UTF8.GetBytes(input)));
            public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            static string Hex(byte[] b) => string.Concat(b.Select(x => x.ToString("x2")));

            public Color GetNamedColor(string name) => Color.Default;

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                    return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
                }
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the stand-in platform.");

            public void OpenUriAction(Uri uri) => Console.WriteLine("[open uri] " + uri);

            public void QuitApplication() => Console.WriteLine("[quit application]");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }
        }
    }
}
