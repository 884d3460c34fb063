/*
 * Gives Xamarin.Forms the platform services it needs to build pages and views in tests without a
 * device. Init installs them once per process and sets the idiom to phone. The services run
 * main-thread work inline, report Android, and return fixed sizes and colours, while tickers,
 * streams and isolated storage throw NotSupportedException.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace lordaLix.Tests.Forms
{
    /// <summary>
    /// Test-local minimum for Xamarin.Forms to load XAML headless (Device.PlatformServices).
    /// Main thread calls run inline; nothing is drawn.
    /// </summary>
    static class FormsTestPlatform
    {
        /// <summary>
        /// Static guard, so every Forms test class can call Init from its constructor and only the
        /// first call installs services.
        /// </summary>
        static bool initialised;

        public static void Init()
        {
            if (initialised) return;
            Device.PlatformServices = new Services();
            Device.SetIdiom(TargetIdiom.Phone);
            initialised = true;
        }

        class Services : IPlatformServices
        {
            /// <summary>
            /// Returning false here, together with the inline BeginInvokeOnMainThread, makes
            /// main-thread work run synchronously on the test thread, so assertions made straight
            /// after a call see its effects.
            /// </summary>
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
            public void BeginInvokeOnMainThread(Action action) => action();
            /// <summary>
            /// Forms animations run on a ticker, so anything that asks for one fails in these
            /// tests.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// Both hash methods return their input unchanged.
            /// </summary>
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            public Color GetNamedColor(string name) => Color.Default;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            /// <summary>
            /// Every view measures as 100 by 20, whatever the constraints are.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) { }
            public void QuitApplication() { }
            /// <summary>
            /// Timer requests are dropped, so their callbacks never run.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
        }
    }
}
