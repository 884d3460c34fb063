/*
 * Hosts the Xamarin.Forms app inside one Android activity and runs its start-up, security checks,
 * auto-logout timers and result routing. OnCreate initialises the platform libraries, stops on a
 * rooted device, wires platform services into AppManager, loads the Forms App, then prepares crash
 * reporting from the stored server and account. A Handler on the main looper drives the inactivity
 * logout. OnUserInteraction and OnResume restart it, OnPause re-posts the logout for the time
 * left, and OnStop can cancel it. Back presses, permission and activity results, new intents and
 * notification extras are routed to AppManager state or DependencyService helpers, most of which
 * is shared through static fields.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Print;
using Android.Provider;
using Android.Gms.Location;
using AndroidX.AppCompat.App;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Webkit;
using Firebase;
using Firebase.Messaging;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using lordaLix.Droid.Library.Utils;
using lordaLix.Forms.Library.Utils;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Native.Utils;
using lordaLix.UI;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms.Android;
using Com.Scottyab.Rootbeer;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using static Java.Util.Jar.Attributes;
using Settings = Android.Provider.Settings;
using System.Net.Security;

namespace lordaLix.Droid
{
    /// <summary>
    /// ConfigChanges of ScreenSize and Orientation keep the activity alive on rotation, so
    /// OnConfigurationChanged runs instead of a restart. SingleTop sends new intents for a running
    /// top instance to OnNewIntent.
    /// </summary>
    [Activity(Label = "lordaLix", Icon = "@mipmap/icon", Theme = "@style/lordaLixMainAppTheme", WindowSoftInputMode = SoftInput.AdjustResize, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, MainLauncher = false, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Exported = true, HardwareAccelerated = false)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Created in OnCreate on the main looper; resetDisconnectTimer, stopDisconnectTimer and
        /// OnPause post and remove the alert and logout actions through it, so those actions run on
        /// the UI thread.
        /// </summary>
        public Handler disconnectHandler;
        /// <summary>
        /// Set in AttachBaseContext to the context before its font scale was overridden;
        /// PrintContext reads it, so it is null until an activity has attached.
        /// </summary>
        private static Context originalContext;
        /// <summary>
        /// Static so OnDestroy can unregister the provider-change receiver that OnCreate
        /// registered.
        /// </summary>
        private static GPSProviderReceiver receiver;
        #region Location Tracking

        /// <summary>
        /// Becomes true near the end of OnCreate, only when the root check passed and no earlier
        /// step threw; nothing in this class sets it back to false.
        /// </summary>
        public static bool bMainActivityStarted = false;

        /// <summary>
        /// Taken from LocationServices in OnCreate; CheckLocationUpdates uses it, so it must not
        /// run before OnCreate has reached that point.
        /// </summary>
        public static SettingsClient mSettingsClient;
        /// <summary>
        /// Built on the main thread by BuildLocationSettingsRequest and passed to
        /// CheckLocationSettings by CheckLocationUpdates.
        /// </summary>
        public static LocationSettingsRequest mLocationSettingsRequest;

        public int RequestCheckSettings = 1;

        /// <summary>
        /// Intent extra keys that CreateNotificationFromIntent reads for a notification's title and
        /// message.
        /// </summary>
        public const string TitleKey = "title";
        public const string MessageKey = "message";


        #endregion

        #region Private attributes

        //Screen Auto-Logout
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Posted on disconnectHandler to run once the full auto-logout time has passed without a
        /// reset. It reaches the logout through the MasterDetailPage's Master cast to
        /// HamburgerPage, so it depends on that page layout being the current MainPage.
        /// </summary>
        System.Action logoutAction = new System.Action(async () =>
        {
            try
            {

                await (((Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.MasterDetailPage).Master) as HamburgerPage).OGLogout();



            }
            catch (Exception ex)
            {
                // A failure in the logout is thrown again as a new exception carrying only the
                // original message.
                throw new Exception(ex.Message);
            }

        });

        /// <summary>
        /// Posted to run AlertBeforeAutoLogout minutes before logoutAction. It shows both a toast
        /// and a dialog on whichever activity is current when it fires.
        /// </summary>
        System.Action alertAction = new System.Action(async () =>
        {

            try
            {
                Android.Widget.Toast.MakeText((Context)Xamarin.Essentials.Platform.CurrentActivity, "Unify will logout in 1 minute", Android.Widget.ToastLength.Long).Show();
                Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder((Context)Xamarin.Essentials.Platform.CurrentActivity);
                dialog.SetTitle("Warning");
                dialog.SetMessage("Unify Will Logout In 1 Minute!!!");
                dialog.Show();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        });

        public const string ReadExternalStoragePermission =
          "android.permission.READ_EXTERNAL_STORAGE";

        #endregion

        private int pendingIntentId;
        private int messageId;
        private TimeSpan ts;
        public EventHandler<Stream> _SuccessHandler;

        /// <summary>
        /// Filled by the background task in OnCreate and read later: UserDetails becomes the crash
        /// attachment text, and the rest go into the crash payload stored in AppCrashDatas.
        /// </summary>
        private static string UserDetails = "";
        private static string UserName = "";
        private static string Sys_WebviewVersion = "";
        private static string Brow_WebviewVersion = "";
        #region Logic

        #region Orientation Update
        /// <summary>
        /// Written by SetDeviceRotation: Portrait for small screens, Sensor for large ones.
        /// </summary>
        public static ScreenOrientation screenorientation;
        /// <summary>
        /// Numeric orientation state: 0 for portrait, 1 for landscape (both set by
        /// OnConfigurationChanged), and 4 when SetDeviceRotation picks sensor rotation.
        /// </summary>
        public static int ScreenOrientations = 0;

        #endregion

        /// <summary>
        /// Start-up sequence. The order matters: the libraries that track the current activity are
        /// initialised before the root check, which reads that activity. Forms is initialised
        /// before any DependencyService lookup. The crash-context task is awaited before App Center
        /// starts, so the attachment callback sees its values. Any exception is logged and the
        /// finally block still runs.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                // Xamarin.Essentials and CrossCurrentActivity must know this activity before
                // IsRooted_Manual, because Check4 gets its context from them.
                Xamarin.Essentials.Platform.Init(this, bundle);
                CrossCurrentActivity.Current.Init(this, bundle);
                ZXing.Net.Mobile.Forms.Android.Platform.Init();
                System.Globalization.HijriCalendar hijriCalendar = new System.Globalization.HijriCalendar();
                System.Globalization.ThaiBuddhistCalendar thaiBuddhistCalendar = new System.Globalization.ThaiBuddhistCalendar();
                // The handler is created before the root check, so it exists even when start-up
                // stops early on a rooted device.
                disconnectHandler = new Handler(Looper.MainLooper, new MyHandlerICallback(this));

                ////////////////////////////For App CrashLogger////

                AppManager.appctxt_version = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;


                ///////Root Check/////////

                RootBeer rootBeer = new RootBeer(Android.App.Application.Context);

                // RootBeer's checks and the manual Check1 to Check4 are combined with OR, so any
                // single positive stops start-up here.
                if (IsRooted_Manual() || rootBeer.IsRooted)
                {
                    Console.WriteLine(" [Unify] Your Device Is Rooted, Unify Will Discard !!");

                    var alert = new Android.App.AlertDialog.Builder(this);
                    alert.Create();
                    alert.SetMessage("Your Device Is Rooted, Unify Will Discard !!");
                    // Pressing Ok ends the whole process, not only this activity.
                    alert.SetPositiveButton("Ok", delegate (object senderAlert, DialogClickEventArgs args)
                    {
                        //Close the app
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    });
                    alert.Show();
                    // Returning here skips Forms loading and every later step, but the finally
                    // block with the deep-link prompt still runs.
                    return;
                }

                // Added to the global ServicePointManager, so it applies to every later HTTPS
                // request made through it. A certificate passes only when its policy check reports
                // no errors.
                ServicePointManager.ServerCertificateValidationCallback +=
               (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
                Window.SetSoftInputMode(SoftInput.AdjustResize);

                // Orientation and device size are settled before Forms.Init, so
                // AppManager.Device_Height and Device_Width are set before the Forms app loads.
                SetDeviceRotation();
                // Blocks the UI thread for about ten milliseconds before Forms.Init.
                Task.Delay(10).Wait();
                Xamarin.Forms.Forms.Init(this, bundle);
                // An empty VmPolicy builder turns off all StrictMode VM checks and penalties for
                // the process.
                StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());

                // The logger is wired first, because the steps below log through
                // AppManager.Timber. The outer catch uses Timber?. because a failure can come
                // before this line.
                AppManager.SetTimber(DependencyService.Get<ITimber>());

                AppManager.SetPrefManager(DependencyService.Get<IPreferenceManager>());

                AppManager.SetStorage(DependencyService.Get<IStoragePath>());

                AppManager.SetNetwork(DependencyService.Get<INetworkConnection>());

                AppManager.SetActivityHelper(DependencyService.Get<IActivityHelper>());

                AppManager.SetKeyManager(DependencyService.Get<IKeyStoreManager>());

                AppManager.SetFCM(DependencyService.Get<IFCMHelper>());

                AppManager.SetKeygaurdManager(DependencyService.Get<IKeygaurdManager>());

                AppManager.SetZip(DependencyService.Get<IZip>());

                AppManager.SetGeoTracker(DependencyService.Get<IGeoTracker>());

                // NfcForms is registered here in code rather than found by DependencyService, and
                // the system database connection is opened before any server lookups.
                DependencyService.Register<INfcForms, NfcForms>();
                DependencyService.Get<ISqliteConnection>().GetSystemConnection();


                AppManager.Timber.Log(LogSeverity.Info, "unify StartService  Starts");

                this.StartService(new Intent(this, typeof(OnClearFromRecentService)));

                AppManager.Timber.Log(LogSeverity.Info, "unify StartService  Ends");

                FirebaseApp.InitializeApp(this);
                // AddRestrictions is async void, so OnCreate continues while its database insert
                // may still be running.
                AddRestrictions();


                AppManager.Timber.Log(LogSeverity.Info, "unify GPS RegisterReceiver  Starts");
                //GPS Provider
                receiver = new GPSProviderReceiver();
                // Listens for location-provider changes such as GPS being switched on or off;
                // OnDestroy unregisters it.
                IntentFilter gpsIntentFilter = new IntentFilter("android.location.PROVIDERS_CHANGED");
                gpsIntentFilter.AddAction("android.intent.action.PROVIDER_CHANGED");
                RegisterReceiver(receiver, gpsIntentFilter);
                AppManager.Timber.Log(LogSeverity.Info, "unify GPS RegisterReceiver  Ends");

                mSettingsClient = LocationServices.GetSettingsClient(this);

                // The Forms App is created here. Everything after this point can read
                // Application.Current and its MainPage.
                LoadApplication(new App("lordaLix"));
                // The launch intent is handled the same way OnNewIntent handles later intents, so
                // notification extras that started the activity are not lost.
                CreateNotificationFromIntent(Intent);


                /////Unhandled Exception//////

                await Task.Run(async () =>
                {
                    try
                    {

                        // A fresh ServerInformation_VM is filled in place by the FET_DEF_SERVER
                        // query, so base_url stays empty when there is no default server.
                        AppManager.SelectedServer = new ServerInformation_VM();
                        AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnCreate]: Fetching default server for crash upload ");
                        await lordaLix.RT.Library.LocalDBHelper.ExecuteOnDBAsync(AppManager.SelectedServer, "FET_DEF_SERVER");
                        AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnCreate]: Fetching default server for crash upload " + AppManager.SelectedServer.base_url);

                        // User details are gathered only when an access token is stored. Without
                        // one, UserName and UserDetails keep their previous values, which start
                        // out empty.
                        if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnCreate]: Access token available & Fetching UserName for crash upload ");
                            UserName = AppManager.KeyStoreManager.Get_AccountInfo("UserName");
                            AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnCreate]: Fetching UserName for crash upload" + UserName);

                            // WebView.CurrentWebViewPackage needs API 26 (Oreo) or later; on older
                            // versions Brow_WebviewVersion stays empty.
                            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                            {
                                Brow_WebviewVersion = Android.Webkit.WebView.CurrentWebViewPackage.VersionName;
                            }


                            Android.Content.PM.PackageManager packageManager = Android.App.Application.Context.PackageManager;
                            if (packageManager != null)
                            {
                                // The system WebView package's version is recorded for crash
                                // reports. If the package is missing, a readable note takes the
                                // version's place.
                                if (IsPackageInstalled("com.google.android.webview", Android.App.Application.Context))
                                {
                                    AppManager.Timber.Log(LogSeverity.Info, "Android System Webview existing in device");
                                    Android.Content.PM.PackageInfo webviewPackageInfo = packageManager.GetPackageInfo("com.google.android.webview", 0);
                                    if (webviewPackageInfo != null)
                                    {
                                        Sys_WebviewVersion = webviewPackageInfo.VersionName;
                                    }
                                }
                                else
                                {
                                    Sys_WebviewVersion = "Android System Webview not found";
                                    AppManager.Timber.Log(LogSeverity.Info, "Android System Webview not existing in device");
                                }

                            }
                            if (!string.IsNullOrEmpty(AppManager.SelectedServer.base_url) && !string.IsNullOrEmpty(UserName))
                            {
                                UserDetails = "UserName=" + UserName + "\nUrl=" + AppManager.SelectedServer.base_url;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnCreate] last user details" + ex?.ToString());
                    }
                });

                // Started only after the awaited task above, so the attachment callback below
                // already has UserDetails filled.
                AppCenter.Start("<APPCENTER_APP_SECRET>", typeof(Analytics), typeof(Crashes));

                // Each crash report gets UserDetails.txt with the latest UserDetails text, which
                // is empty when no user or server was found.
                Crashes.GetErrorAttachments = (ErrorReport report) =>
                {
                    return new ErrorAttachmentLog[]
                    {
                  ErrorAttachmentLog.AttachmentWithText(UserDetails, "UserDetails.txt")
                    };

                };


                // The previous session's crash report is collected only once App Center has
                // started.
                var isCrashedInLastSession = await Crashes.HasCrashedInLastSessionAsync();
                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnCreate]:HasCrashedInLastSessionAsync" + isCrashedInLastSession.ToString());
                if (isCrashedInLastSession)
                {
                    try
                    {
                        var report = await Crashes.GetLastSessionCrashReportAsync();
                        if (report != null)
                        {
                            var appcenterdata = JsonConvert.SerializeObject(report);
                            // The crash payload is kept only when both server and user are known.
                            // AppCrashDatas then holds a JSON object with the App Center report,
                            // the user, the URL and both WebView versions.
                            if (!string.IsNullOrEmpty(AppManager.SelectedServer.base_url) && !string.IsNullOrEmpty(UserName))
                            {
                                Dictionary<string, string> dictvalues = new Dictionary<string, string>()
                                {
                                     { "Appcenter", appcenterdata},
                                    {"Username", UserName },
                                    {"Url", AppManager.SelectedServer.base_url },
                                    {"SysWebview_VersionName", Sys_WebviewVersion },
                                    {"BrowserWebview_VersionName", Brow_WebviewVersion }
                                };

                                if (dictvalues.Count > 0)
                                {
                                    AppManager.AppCrashDatas = JsonConvert.SerializeObject(dictvalues);
                                }

                            }
                        }

                        // At start-up the mock-location check runs only inside this branch, that
                        // is, after a crash in the last session. OnResume runs the same check on
                        // every resume.
                        bool isLocationPermissionGranted = await DependencyService.Get<ILocationPermission>().IsLocationPermissionGranted();
                        if (isLocationPermissionGranted)
                        {

                            bool IsMock = await DependencyService.Get<IGeoTracker>().IsMock();
                            if (IsMock)
                            {
                                {
                                    var alert = new Android.App.AlertDialog.Builder(this);
                                    alert.Create();
                                    alert.SetMessage("Cannot Modify Location , App will discard !!");
                                    alert.SetPositiveButton("Ok", delegate (object senderAlert, DialogClickEventArgs args)
                                    {
                                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                                    });
                                    alert.Show();
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[MainActivity]CrashReport" + ex?.ToString());
                    }
                }



                // Tells the Forms app to resize its window for the soft keyboard, matching the
                // AdjustResize set on the activity.
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current, WindowSoftInputModeAdjust.Resize);
                if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                {

                    try
                    {
                        Window.DecorView.OnWindowSystemUiVisibilityChanged(SystemUiFlags.Fullscreen);
                        // Status bar colour and hidden action bar are applied only on API 21 and
                        // later. A failure here is logged and start-up continues.
                        Window.SetStatusBarColor(new Android.Graphics.Color(16, 27, 39));
                        SupportActionBar.Hide();
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber.Log(LogSeverity.Error, "Main Activity : on Create statusBarHeightInfo", ex);
                    }
                }


                // Flags read elsewhere to learn that the UI is running; OnDestroy resets
                // isapprunning to false.
                FCMFirebaseMessagingService.isapprunning = true;
                bMainActivityStarted = true;

                AppManager.DeviceID = DependencyService.Get<IDeviceDetails>().GetDeviceId();
                // Camera and storage-read permissions are requested at the end of start-up, before
                // the app-update check.
                await permission();


                await DependencyService.Get<IAppUpdate>().AppUpdate();

            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[MainActivity.OnCreate] Exception", ex);
            }
            finally
            {
                // This runs on every exit from the try, including the rooted-device return and
                // swallowed exceptions. A server handed in by a deep link is therefore always
                // offered to the user.
                if (AppManager.ServerInfo_VM != null)
                {
                    // A pending "open" shortcut, in any letter case, is cleared before the server
                    // prompt.
                    if (AppManager.Shortcut.Equals("open", StringComparison.OrdinalIgnoreCase))
                    {
                        AppManager.Shortcut = string.Empty;
                    }

                    await DeepLinkPermission();
                }
            }
        }

        /// <summary>
        /// Once the user confirms it, saves the deep-linked server as the default and opens the
        /// server list. ServerInfo_VM must be set before this is called.
        /// </summary>
        public async Task DeepLinkPermission()
        {
            try
            {
                //Handle Deeplink. 

                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity][DeepLinkPermission]", "DeepLinkPermission Starts");
                // The link comes from outside the app, so the user confirms the server before it
                // becomes the default; a refused link is dropped.
                if (!await (App.Current as App).MainPage.DisplayAlert("Add Server", "Add the server " + AppManager.ServerInfo_VM.name + " (" + AppManager.ServerInfo_VM.base_url + ") and sign in to it?", "Yes", "No"))
                {
                    AppManager.ServerInfo_VM = null;
                    return;
                }
                // A confirmed deep-link server is stored as the default (is_default 1) through the
                // same INS_NEW_SERVER_DEF query that AddRestrictions uses.
                AppManager.ServerInfo_VM.is_default = 1;
                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity][DeepLinkPermission]", "ServerInfo_VM.name: " + AppManager.ServerInfo_VM.name + "ServerInfo_VM.url: " + AppManager.ServerInfo_VM.base_url + " ServerInfo_VM.is_default:  " + AppManager.ServerInfo_VM.is_default);

                await lordaLix.RT.Library.LocalDBHelper.ExecuteOnDBAsync(AppManager.ServerInfo_VM, "INS_NEW_SERVER_DEF");
                (App.Current as App).MainPage = new Xamarin.Forms.NavigationPage(new ServerListPage(true));
                AppManager.ServerInfo_VM = null;
            }



            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity][DeepLinkPermission] Exception: ", ex);
                // Rethrown, so the exception reaches the caller: the finally block of OnCreate.
                throw;
            }
        }

        /// <summary>
        /// Restarts the inactivity countdown. An AUTOLOGOUT_IN_MINS of 0 turns it off. Each pending
        /// copy of both actions is removed before it is posted again, so both delays count from
        /// now.
        /// </summary>
        public void resetDisconnectTimer()
        {
            try
            {
                if (AppManager.AUTOLOGOUT_IN_MINS != 0)
                {
                    // Stopwatch.Start resumes without clearing, and nothing here resets it, so
                    // Elapsed adds up all running time between OnPause stops.
                    stopwatch.Start();

                    disconnectHandler.RemoveCallbacks(alertAction);
                    // Example: a 15-minute limit with a 1-minute warning posts the alert after
                    // 900000 − 60000 = 840000 ms.
                    disconnectHandler.PostDelayed(alertAction, (AppManager.AUTOLOGOUT_IN_MINS * 60 * 1000) - (AppManager.AlertBeforeAutoLogout * 60 * 1000));

                    disconnectHandler.RemoveCallbacks(logoutAction);
                    disconnectHandler.PostDelayed(logoutAction, AppManager.AUTOLOGOUT_IN_MINS * 60 * 1000);

                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

        }

        /// <summary>
        /// Only logoutAction is removed; a queued alertAction still fires.
        /// </summary>
        public void stopDisconnectTimer()
        {
            try
            {
                disconnectHandler.RemoveCallbacks(this.logoutAction);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Hands the title and message extras to the notification manager when the intent has any
        /// extras. A missing key gives a null string; a null intent does nothing.
        /// </summary>
        public void CreateNotificationFromIntent(Intent intent)
        {
            try
            {
                if (intent?.Extras != null)
                {
                    string title = intent.GetStringExtra(TitleKey);
                    string message = intent.GetStringExtra(MessageKey);
                    DependencyService.Get<INotificationManager>().ReceiveNotification(title, message);
                }

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.CreateNotificationFromIntent] " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Only queues the build on the main thread, so the request may not exist yet when the
        /// returned task completes. The catch covers the queuing, not the build.
        /// </summary>
        public static async Task BuildLocationSettingsRequest()
        {
            try
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    mLocationSettingsRequest = new LocationSettingsRequest.Builder().Build();
                });
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Needs mSettingsClient from OnCreate and a request already built by
        /// BuildLocationSettingsRequest. Failures go to StartLocationUpdatesOnFailureListener with
        /// the current activity cast to MainActivity.
        /// </summary>
        public static async Task CheckLocationUpdates()
        {
            try
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    mSettingsClient.CheckLocationSettings(mLocationSettingsRequest)
                       .AddOnFailureListener(Xamarin.Essentials.Platform.CurrentActivity, new StartLocationUpdatesOnFailureListener() { Activity = (MainActivity)Xamarin.Essentials.Platform.CurrentActivity });

                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called instead of a restart because of the ConfigChanges in the Activity attribute. It
        /// records landscape as 1 and any other orientation as 0.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            try
            {
                base.OnConfigurationChanged(newConfig);
              

                if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
                {
                    ScreenOrientations = 1;
                }
                else
                {
                    ScreenOrientations = 0;
                }


            }
            catch (Exception )
            {
               
            }
        }

        /// <summary>
        /// Keeps the raw base context for printing. It then attaches a copy of the configuration
        /// with FontScale 1, so the system font-size setting does not scale the app's text.
        /// </summary>
        protected override void AttachBaseContext(Context @base)
        {
            try
            {
                originalContext = @base;

                Android.Content.Res.Configuration overrideConfiguration = new Android.Content.Res.Configuration(@base.Resources.Configuration);
                overrideConfiguration.FontScale = 1;
                base.AttachBaseContext(@base.CreateConfigurationContext(overrideConfiguration));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.AttachBaseContext] Exception", ex);
            }
        }

        /// <summary>
        /// FLAG_SECURE keeps the window out of screenshots and screen recordings; a failure is
        /// reported to App Center rather than thrown.
        /// </summary>
        public void DisableScreenShot()
        {
            try
            {
                Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Reads managed app configuration (app restrictions). When serverURL is set, it inserts
        /// that server into the local database with a new random app_folder.
        /// </summary>
        public async void AddRestrictions()
        {
            try
            {
                RestrictionsManager restrictionsManager = GetSystemService(Context.RestrictionsService) as RestrictionsManager;

                //Read
                Bundle appRestrictions = restrictionsManager.ApplicationRestrictions;


                if (appRestrictions.ContainsKey("serverURL"))
                {
                    if (!string.IsNullOrEmpty(appRestrictions.GetString("serverURL")))
                    {
                        string url = appRestrictions.GetString("serverURL");
                        // A missing or empty serverName falls back to the fixed name "Server 1 ",
                        // trailing space included.
                        string name = string.IsNullOrEmpty(appRestrictions.GetString("serverName")) ? "Server 1 " : appRestrictions.GetString("serverName");
                        // GetBoolean returns false when the "Default" key is absent, so such a
                        // server is stored with is_default 0.
                        bool defaultBool = (appRestrictions.GetBoolean("Default")) ? true : false;
                        AppManager.Timber.Log(LogSeverity.Info, "On Create Server URL = " + url + "Server Name = " + name + "IsDefault = " + defaultBool);
                        await lordaLix.RT.Library.LocalDBHelper.ExecuteOnDBAsync(new ServerInformation_VM() { base_url = url, name = name, is_default = (defaultBool == true ? 1 : 0) ,app_folder = System.Guid.NewGuid().ToString()}, "INS_NEW_SERVER_DEF");
                    }

                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[Main Activity.AddRestrictions] Exception ", ex);
            }

        }

        /// <summary>
        /// Uses the context saved in AttachBaseContext, so it needs an activity to have attached
        /// first.
        /// </summary>
        public static PrintManager PrintContext()
        {
            return (PrintManager)originalContext.GetSystemService(Context.PrintService);
        }

        /// <summary>
        /// Back handling depends on the current Forms page. On a web page in the detail area, with
        /// the menu closed, the first matching state wins: camera, scanner, biometrics, report
        /// error, then back-button script. The web page or a loader as MainPage swallows the press,
        /// and the server list sends the task to the background. Page types not listed get no
        /// action.
        /// </summary>
        public override async void OnBackPressed()
        {
            try
            {
                if (Xamarin.Forms.Application.Current.MainPage is MasterDetailPage)
                {

                    if ((Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).Detail is VWWebPage && !(Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).IsPresented)
                    {

                        // Closing the camera or scanner only clears its flag and lets the default
                        // back behaviour run.
                        if (AppManager.IsCameraSource)
                        {
                            AppManager.IsCameraSource = false;
                            base.OnBackPressed();
                        }
                        else if (AppManager.IsScannerEnabled)
                        {
                            AppManager.IsScannerEnabled = false;
                            base.OnBackPressed();

                        }
                        else if (!(AppManager.GetAppManager().IsSyncRequired) && !(Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).IsPresented && AppManager.GetAppManager().IsBiometricsEnabled)
                        {
                            // The flag is cleared before the face check, so this branch runs only
                            // once per enabling. A passed check starts a full background sync with
                            // uploads.
                            AppManager.GetAppManager().IsBiometricsEnabled = false;
                            bool isFaceIDSucceeded = await AppManager.FaceIDHelper.DoFaceID(Resource.String.label_unify_msg_authenticate_with_your_deviceid, Resource.String.label_unify_msg_deviceid_cancel);
                            if (isFaceIDSucceeded)
                            {
                                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnBackPress] FaceID Authentication Success ");
                                (((Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).Detail as VWWebPage).GetPageModel() as VWWebPage_VM).SyncBackGroundData(Constants.API_OPERATION_SYNC_DATA_COMPLETE_WITH_UPLOADS);
                            }
                        }
                        else if (AppManager.GetAppManager().IsReportPageError)
                        {

                            /////report page error- back press so refresh webpage/////
                            AppManager.GetAppManager().IsReportPageError = false;
                            (((Xamarin.Forms.Application.Current.MainPage as MasterDetailPage)
                                .Detail) as VWWebPage)?.ResetBrowsers();

                        }
                        else if (AppManager.GetAppManager().GetBackButtonConfig() == BackButtonConfig.ENABLE)
                        {
                            //////back button click function call - template should support when this config enabled/////
                            RT.Library.PluginResult result = new RT.Library.PluginResult("BACKBUTTONCLICK", RT.Library.PluginResult.Status.INTERNALERROR);
                            // The web template is told of the press by running a BACKBUTTONCLICK
                            // plugin-result script, and the activity itself does not go back.
                            result.CallbackId = "BACKBUTTONCLICK";
                            ((Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).Detail as VWWebPage).ExecuteScript(result.ToString());
                        }

                        else
                        {
                            // Default path: the camera flag is cleared again and the normal back
                            // behaviour runs.
                            AppManager.IsCameraSource = false;
                            base.OnBackPressed();
                        }
                    }
                    else
                    {
                        base.OnBackPressed();
                    }

                }
                else if (Xamarin.Forms.Application.Current.MainPage is VWWebPage)
                {
                }
                else if (Xamarin.Forms.Application.Current.MainPage is RT.UI.UserControls.VWCustomProgressLoaderPage)
                {

                }
                else if (Xamarin.Forms.Application.Current.MainPage is ServerListPage)
                {
                    // The task goes to the background instead of finishing the activity, so the
                    // app stays in memory.
                    MoveTaskToBack(true);

                }
                else if ((Xamarin.Forms.Application.Current.MainPage as NavigationPage)?.CurrentPage is RT.UI.UserControls.VWCustomProgressLoaderPage)
                {
                }
                else if ((Xamarin.Forms.Application.Current.MainPage as NavigationPage)?.CurrentPage is ServerListPage)
                {
                    MoveTaskToBack(true);

                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnBackPress] Exception ", ex);
            }
        }

        /// <summary>
        /// With SingleTop launch mode, an intent for the running instance lands here. It is passed
        /// to the NFC helper first, then checked for notification extras.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            try
            {
                base.OnNewIntent(intent);


                var extras = intent.Extras;
                DependencyService.Get<INFCHelper>().ProcessIntent(intent);

                CreateNotificationFromIntent(intent);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnNewIntent] Exception ", ex);
            }
        }

        /// <summary>
        /// Request 1000 is read as three results, with index 2 treated as "location always". On API
        /// 29 and later, a granted index 2 sets IsLocationAlways. Below API 29, the first two
        /// granted with index 2 not granted also sets it.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if ((int)Android.OS.Build.VERSION.SdkInt >= 29)  //Android 10 version check
            {
                // Example on API 29: results [Granted, Granted, Granted] set IsLocationAlways;
                // [Granted, Granted, Denied] only log and return.
                if (requestCode == 1000 && grantResults[2] == Android.Content.PM.Permission.Granted)
                {
                    AppManager.Timber?.Log(LogSeverity.Info, " Location always in Permission Settings Page Granted ! ");
                    AppManager.IsLocationAlways = true;

                }


                if (requestCode == 1000 && (grantResults[0] == Android.Content.PM.Permission.Granted && grantResults[1] == Android.Content.PM.Permission.Granted && grantResults[2] != Android.Content.PM.Permission.Granted))
                {
                    AppManager.Timber?.Log(LogSeverity.Info, " Location when in use / Other Permission in Settings Page chosen ! ");
                    return;
                }

            }
            else if (requestCode == 1000 && (grantResults[0] == Android.Content.PM.Permission.Granted && grantResults[1] == Android.Content.PM.Permission.Granted && grantResults[2] != Android.Content.PM.Permission.Granted)) //Android 9 and below version
            {
                // Below API 29 the same pattern [Granted, Granted, Denied] counts as "always",
                // probably because the third result holds no separate background permission there.
                AppManager.Timber?.Log(LogSeverity.Info, " Android version Less than 10 Location Permission in Settings Page chosen ! ");
                AppManager.IsLocationAlways = true;
                return;
            }
            else
            {
                AppManager.Timber?.Log(LogSeverity.Info, " Android version Less than 10 Location Permission in Settings Page NOT chosen ! ");
            }


        }

        /// <summary>
        /// Any touch or key event restarts the auto-logout countdown, once the master page has
        /// loaded.
        /// </summary>
        public override void OnUserInteraction()
        {
            try
            {
                AppManager.Timber.Log(LogSeverity.Info, "User Interacted with screen: Timer will reset");
                if (AppManager.IsMasterPageLoaded)
                {
                    resetDisconnectTimer();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnUserInteraction]" + ex.Message);
            }
        }

        /// <summary>
        /// Runs on every return to the foreground. It checks for mock location and app updates,
        /// restarts the logout timer, checks the automatic-time setting, restarts NFC and handles a
        /// pending notification for the signed-in user.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            try
            {
                bool isLocationPermissionGranted = await DependencyService.Get<ILocationPermission>().IsLocationPermissionGranted();

                if (isLocationPermissionGranted)
                {

                    // A mock location offers only an Ok button, which ends the process.
                    bool IsMock = await DependencyService.Get<IGeoTracker>().IsMock();
                    if (IsMock)
                    {

                        {
                            var alert = new Android.App.AlertDialog.Builder(this);
                            alert.Create();
                            alert.SetMessage("Cannot Modify Location , App will discard !!");
                            alert.SetPositiveButton("Ok", delegate (object senderAlert, DialogClickEventArgs args)
                            {
                                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                            });
                            alert.Show();
                        }

                    }
                }

                await DependencyService.Get<IAppUpdate>().AppUpdate();


                if (AppManager.IsMasterPageLoaded)
                {
                    resetDisconnectTimer();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnResume] " + ex.Message);
            }

            // Blocks the UI thread for about ten milliseconds before the time-setting check.
            Task.Delay(10).Wait();

            // Settings.Global.AutoTime is 1 when automatic date and time is on. Any other value
            // shows a toast and a snackbar warning each time the app resumes.
            if (Android.Provider.Settings.Global.GetInt(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Global.AutoTime) == 1)
            {
                AppManager.Timber.Log(LogSeverity.Info, " [DSActivityHelper.OAuth_Authentication]:: Automatic Time & Date is Enabled");
            }
            else
            {
                Toast.MakeText((Context)Xamarin.Essentials.Platform.CurrentActivity, "Automatic Time & Date is Disabled", ToastLength.Long).Show();
                AppManager.Timber.LogStringWithSnackBar("[DSActivityHelper.OAuth_Authentication]:: Automatic Time & Date is Disabled");
                AppManager.Timber.Log(LogSeverity.Info, "[DSActivityHelper.OAuth_Authentication]:: Automatic Time & Date is Disabled");
            }

            try
            {
                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnResume] ***** OnResume ");
                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnResume] ***** App in Foreground  ");
                try
                {
                    // NFC is restarted only when AppManager.NFCFlag is set; an NFC failure is
                    // logged without stopping the rest of OnResume.
                    if (AppManager.NFCFlag)
                    {
                        DependencyService.Get<INFCHelper>().StartNFC();
                    }
                }
                catch (Exception e)
                {
                    AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnResume] NFC Exception Occured: " + e);
                }

                // A stored notification is handled only when the signed-in user is known and
                // matches its target user, ignoring case.
                if (AppManager.FCM_Notify != null && AppManager.GetAppManager() != null && AppManager.GetAppManager().GetUserContext() != null && !string.IsNullOrEmpty(AppManager.FCM_User) && !string.IsNullOrEmpty(AppManager.GetAppManager().GetUserContext().User))
                {

                    // Example: FCM_User "JDoe" matches context user "jdoe". With data present and
                    // a MasterDetailPage showing, the menu page rechecks connectivity and activity
                    // counts.
                    if (AppManager.FCM_User.Equals(AppManager.GetAppManager().GetUserContext().User, StringComparison.OrdinalIgnoreCase))
                    {
                        /////to handle item present from null tap in android device.

                        if (AppManager.FCM_Notify?.data?.Count > 0)
                        {
                            var mainPage = Xamarin.Forms.Application.Current.MainPage;
                            if (mainPage is MasterDetailPage)
                            {
                                ///to check internet and display activity item count from notification value///
                                await (((mainPage as Xamarin.Forms.MasterDetailPage).Master) as HamburgerPage).CheckActivityIsOffline();
                            }
                        }
                    }
                }

                // Cleared last, so an exception above leaves the app marked as in the background.
                AppManager.isappbackground = false;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnResume] Exception ", ex);
            }

        }



        /// <summary>
        /// Picks portrait or sensor rotation from the physical screen diagonal. It also stores the
        /// screen size in density-independent units in AppManager.
        /// </summary>
        private void SetDeviceRotation()
        {
            try
            {


                Android.Util.DisplayMetrics metrics = new Android.Util.DisplayMetrics();

               WindowManager.DefaultDisplay.GetMetrics(metrics);


                // Pixels divided by dots per inch give inches on each axis.
                float widthInInches = metrics.WidthPixels / metrics.Xdpi;
                float heightInInches = metrics.HeightPixels / metrics.Ydpi;

              
                RequestedOrientation = ScreenOrientation.Portrait;



                // Example: 1080 × 2340 px at 400 dpi gives 2.7 × 5.85 inches, and √(7.29 + 34.22)
                // ≈ 6.44, so the phone branch is taken.
                double diagonalInches = Math.Sqrt((widthInInches * widthInInches) + (heightInInches * heightInInches));

                AppManager.Device_Height = metrics.HeightPixels / metrics.Density;
                AppManager.Device_Width = metrics.WidthPixels / metrics.Density;
                // 6.5 inches or less is handled as a phone. Anything larger is allowed to rotate
                // with the sensor.
                if (diagonalInches <= 6.5)
                {
              
                    screenorientation = ScreenOrientation.Portrait;
                    RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
                    ScreenOrientations = 0;
                    // The last assignment wins: after portrait is set, Locked keeps whatever
                    // orientation is current.
                    RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Locked;

                }
                else
                {
                   
                    screenorientation = ScreenOrientation.Sensor;
                    RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Sensor;
                    ScreenOrientations = 4;

                }

            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Counts the app as backgrounded only while a MasterDetailPage is the MainPage. The timer
        /// work below depends on that flag.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                if (Xamarin.Forms.Application.Current.MainPage is MasterDetailPage)
                {
                    AppManager.isappbackground = true;
                    
                }
                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnPause] ***** ON OnPause ");
                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnPause] ***** App in background ");

                try
                {
                    // Runs only with auto-logout on and the app counted as backgrounded.
                    if (AppManager.isappbackground && AppManager.AUTOLOGOUT_IN_MINS != 0)
                    {
                        stopwatch.Stop();
                        ts = stopwatch.Elapsed;
                        long totalMS = (long)ts.TotalMilliseconds;
                        string title = "Warning";
                        string message = "Unify Will Logout In " + AppManager.AlertBeforeAutoLogout + " Minutes";

                        // The warning notification is scheduled for the time before logout.
                        // Example: a 15-minute limit with 5 minutes of warning schedules it 10
                        // minutes from now.
                        DependencyService.Get<INotificationManager>().SendNotification(title, message, DateTime.Now.AddMinutes(AppManager.AUTOLOGOUT_IN_MINS - AppManager.AlertBeforeAutoLogout));

                        // While backgrounded, the logout is re-posted for the time left. Example:
                        // a 15-minute limit with 5 minutes elapsed gives 900000 − 300000 = 600000
                        // ms. A pending copy of the same action is removed first.
                        disconnectHandler.RemoveCallbacks(logoutAction);
                        disconnectHandler.PostDelayed(logoutAction, (AppManager.AUTOLOGOUT_IN_MINS * 60 * 1000) - totalMS);
                    }
                }

                catch (Exception ex)
                {
                    AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnPause] " + ex.Message);
                }





            }
            catch (Exception )
            {
                
            }
            finally
            {
                // base.OnPause runs in finally, so it is called even when the work above throws.
                base.OnPause();
            }

        }


        /// <summary>
        /// Routes results by request code: 1 is a file pick started by StartActivity, 3 is the
        /// location-settings dialog, and the passcode code completes the pending passcode task.
        /// Code 2 is only logged.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // A file pick is handled only when it succeeded; a cancelled pick does nothing.
                if (requestCode == 1 && resultCode == Result.Ok)
                {
                    Android.Net.Uri uri = null;
                  
                    // The returned intent is disposed when this block ends.
                    using (data)
                    {
                        try
                        {
                            if (data != null && AppManager.FileBrowse_plugin != null)
                            {
                                uri = data.Data;
                                GetSAF_Intend(Android.App.Application.Context.ContentResolver, uri);
                                var stream = Android.App.Application.Context.ContentResolver.OpenInputStream(uri);
                                // The stream is closed as soon as the handler returns, so the
                                // handler must read it before then; the sender passed is an empty
                                // string.
                                _SuccessHandler(string.Empty, stream);
                                stream.Close();
                                stream = null;

                            }
                            else
                            {
                                Exception exception = new Exception("Unable to fetch file");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while reading the picked file is shown as a
                            // storage-permission message and logged.
                            var alert = new Android.App.AlertDialog.Builder(this);
                            alert.Create();
                            alert.SetMessage(" Need Storage Permission from Device Settings");
                            alert.Show();

                            AppManager.Timber.Log(LogSeverity.Error, "OnActivityResult : Converting InputStream in MainActivity : ", ex);
                        }

                    }
                }
                else if (requestCode == 2)
                {
                    try
                    {

                        AppManager.Timber.Log(LogSeverity.Info, " [MainActivity.OnActivityResult]  requestCode : " + requestCode.ToString());

                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber.Log(LogSeverity.Error, " [MainActivity.OnActivityResult]  Exception : ", ex);

                    }

                }

                else if (requestCode == 3)
                {
                    // A cancelled location-settings dialog opens the device's location settings
                    // page; an Ok result does nothing.
                    if (resultCode != Result.Ok)
                    {
                        if (resultCode == Result.Canceled)
                        {
                            try
                            {
                                DependencyService.Get<ILocationPermission>().OpenDeviceLocationSettingsPage();
                            }
                            catch (Exception e)
                            {

                            }
                        }
                    }
                }

                else if (requestCode == AppConstants.SYS_INTENT_PASCODE_REQ_CODE && resultCode == Result.Ok)
                {
                    // Completes the passcode task set up in the Forms app, so whatever awaits it
                    // continues with true.
                    UI.App._tcs_passcode.SetResult(true);
                }
                else if (requestCode == AppConstants.SYS_INTENT_PASCODE_REQ_CODE && resultCode == Result.Canceled)
                {
                    // A cancelled passcode deletes the stored account data before reporting false.
                    DependencyService.Get<IKeyStoreManager>().DeleteAccountStore();
                    UI.App._tcs_passcode.SetResult(false);
                }

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnActivityResult] Exception", ex);
            }



        }

        /// <summary>
        /// Fills AppManager.fileSerciceHelper with the picked file's MIME type, extension and name.
        /// A content URI is resolved through the ContentResolver; any other URI is taken from its
        /// last path segment.
        /// </summary>
        public static void GetSAF_Intend(ContentResolver CR, Android.Net.Uri uri)
        {
            int nameIndex = 0;
            try
            {

                // The query, since it only applies to a single document, will only return one row.
                // no need to filter, sort, or select fields, since we want all fields for one document

                if (uri.Scheme == "content")
                {
                    // For content URIs the extension comes from the MIME type, not the name.
                    // Example: display name "report.PDF" with type application/pdf becomes
                    // "report.pdf".
                    global::Android.Database.ICursor cursor = null;
                    AppManager.fileSerciceHelper.MimeType = CR.GetType(uri);
                    AppManager.fileSerciceHelper.FileExtention = MimeTypeMap.Singleton.GetExtensionFromMimeType(Android.App.Application.Context.ContentResolver.GetType(uri));
                    cursor = Android.App.Application.Context.ContentResolver.Query(uri, null, null, null, null);
                    try
                    {
                        if (cursor != null && cursor.MoveToFirst())
                        {
                            nameIndex = cursor.GetColumnIndex(Android.Provider.MediaStore.MediaColumns.DisplayName);
                            cursor.MoveToFirst();
                            AppManager.fileSerciceHelper.FileName = System.IO.Path.GetFileNameWithoutExtension(cursor.GetString(nameIndex)) + "." + AppManager.fileSerciceHelper.FileExtention;
                        }
                    }
                    finally
                    {
                        // Runs even when the first row can't be read, so the cursor is released
                        // after this lookup.
                        cursor.Close();
                    }


                }
                else
                {

                    // Example: a last segment of "a.txt" gives extension "txt" and the MIME type
                    // looked up for it. A name without a dot makes LastIndexOf return -1, so the
                    // whole name becomes the extension.
                    string fileName = uri.LastPathSegment;
                    AppManager.fileSerciceHelper.FileName = fileName;
                    AppManager.fileSerciceHelper.FileExtention = fileName.Substring(fileName.LastIndexOf('.') + 1);
                    if (!string.IsNullOrEmpty(AppManager.fileSerciceHelper.FileExtention))
                    {
                        AppManager.fileSerciceHelper.MimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(AppManager.fileSerciceHelper.FileExtention.ToLower());

                    }
                }

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.GetMimeType_Intend] Exception", ex);
            }

        }
        /// <summary>
        /// Keeps the handler for OnActivityResult and starts the picker with request code 1, which
        /// is the code that branch expects.
        /// </summary>
        public void StartActivity(Intent activityType, EventHandler<Stream> SuccessHandler)
        {
            _SuccessHandler = SuccessHandler;
            StartActivityForResult(activityType, 1);
        }

        /// <summary>
        /// Requests camera permission, then storage-read permission, one after the other. The
        /// statuses are not returned: Task.CompletedTask.IsCompleted is true, so the method returns
        /// true even when the requests fail.
        /// </summary>
        public async Task<bool> permission()
        {
            try
            {
                Permissions.ShouldShowRationale<Permissions.Camera>();
                Permissions.ShouldShowRationale<Permissions.StorageRead>();

                var cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();
                var storageReadStatus = await Permissions.RequestAsync<Permissions.StorageRead>();
            }

            catch (Exception )
            {

            }
            return Task.CompletedTask.IsCompleted;
        }


        protected override void OnStart()
        {
            base.OnStart();
            AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnDestroy] ***** OnStart ");
        }


        protected override void OnStop()
        {
            base.OnStop();
            AppManager.Timber.Log(LogSeverity.Info, " App is idle, User will logout ");
            // Unless the app went to the background with auto-logout on (OnPause re-posted the
            // logout for the time left), the logout action is removed here. A posted warning
            // (alertAction) stays queued on the handler.
            if (!(AppManager.isappbackground && AppManager.AUTOLOGOUT_IN_MINS != 0))
            {
                this.stopDisconnectTimer();
            }
            AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnDestroy] ***** OnStop ");
        }


        /// <summary>
        /// base.OnDestroy runs first. Then the app is marked as not running, the GPS receiver is
        /// unregistered, and, unless Continue_Tracking is set, the menu page reviews location
        /// tracking.
        /// </summary>
        protected override async void OnDestroy()
        {
            try
            {

                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnDestroy] ***** ON Destroy starts ");
                base.OnDestroy();



                FCMFirebaseMessagingService.isapprunning = false;
                if(receiver!=null)
				{
                    UnregisterReceiver(receiver);
                }

                // The tracking check is reached only when the MainPage is still a
                // MasterDetailPage.
                if (!AppManager.Continue_Tracking)
                {
                    Page mpage = Xamarin.Forms.Application.Current.MainPage;
                    if (mpage is MasterDetailPage)
                    {
                        await ((mpage as Xamarin.Forms.MasterDetailPage).Master as HamburgerPage).CheckLocationTracking();
                    }
                }

                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnDestroy] ***** ON Destroy Ends");

                //  Not running when it killed from recent
                AppManager.Timber.Log(LogSeverity.Info, "[MainActivity.OnPause] ***** App killed ");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MainActivity.OnDestroy] Exception", ex);
            }
        }


        #endregion


        #region RootCheck
        /// <summary>
        /// Logs the result of each check, then evaluates them again with OR, so the checks run
        /// twice and the second pass stops at the first positive.
        /// </summary>
        private static bool IsRooted_Manual()
        {
            Console.WriteLine("[Unify MainActivity.IsRooted_Manual] Check1() = " + Check1().ToString() + " Check2() =  " + Check2().ToString() + "  Check3() = " + Check3().ToString() + "  Check4() = " + Check4(CrossCurrentActivity.Current.Activity).ToString());

            return Check1() || Check2() || Check3() || Check4(Xamarin.Essentials.Platform.CurrentActivity);
        }

        /**
          * Checks build.prop file.
          * Check whether device was built with dev/test keys
          * @return true if device is rooted else false
          */
        static bool Check1()
        {
            String buildTags = "";
            try
            {
                buildTags = Android.OS.Build.Tags;
                Console.WriteLine("[Unify MainActivity.check1 in check1");
            }
            catch (Exception e)
            {
                Console.WriteLine("[Unify MainActivity.check1] " + e.StackTrace);
                throw e;
            }
            // True when the build tags contain "test-keys"; a null tag string counts as not
            // rooted.
            return buildTags != null && buildTags.Contains("test-keys");
        }

        /**
         * Checks common root files
         * check whether device includes several typical files which
         * indicate a rooted device
         * @return true if device is rooted else false
         */
        static bool Check2()
        {
            try
            {
                Console.WriteLine("[Unify MainActivity.check2] in check2");
                // Fixed locations of superuser binaries and apps; the first path found makes the
                // check true.
                string[] paths = { "/system/app/Superuser.apk", "/sbin/su", "/system/bin/su",
                    "/system/xbin/su", "/data/local/xbin/su", "/data/local/bin/su",
                    "/system/sd/xbin/su", "/system/bin/failsafe/su",
                    "/data/local/su", "/su/bin/su"};
                foreach (String path in paths)
                {
                    if (new Java.IO.File(path).Exists())
                    {
                        return true; // Dangerous 
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("[Unify MainActivity.check2] " + e.StackTrace);
                throw e;

            }
            return false; // safe now
        }

        /**
         * Try to run "which su" from Process
         * @return true if device is rooted else false
         */
        static bool Check3()
        {
            Java.Lang.Process process = null;
            try
            {
                Console.WriteLine("[Unify MainActivity.check3] in check3");
                process = Java.Lang.Runtime.GetRuntime().Exec(new String[] { "/system/xbin/which", "su" });
                // if application can run command as su, this means su file exists
                Java.IO.BufferedReader reader = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(process.InputStream));
                // Any line of output from which means su is on the device; no output means it
                // isn't.
                if (reader.ReadLine() != null)
                {
                    return true; // su command can be run from application
                }
                return false; //so device is not rooted
            }
            catch (Java.Lang.Throwable t)
            {
                // application has no su rights
                Console.WriteLine("[Unify MainActivity.check3] " + t.StackTrace);
                // A failure to run the command counts as not rooted.
                return false;
            }
            finally
            {
                if (process != null)
                    process.Destroy();
            }
        }

        /**
        * Checks if applications exists that can only be installed on rooted devices
        * @return true if device is rooted else false
        */
        static bool Check4(Android.Content.Context context)
        {
            bool isRooted = false;
            try
            {
                Console.WriteLine("[Unify MainActivity.check4] in check4");
                // A known superuser-management package being installed counts as rooted; any
                // exception leaves the result false.
                isRooted = IsPackageInstalled("eu.chainfire.supersu", context);
            }
            catch (Exception e)
            {
                Console.WriteLine("[Unify MainActivity.check4] " + e.StackTrace);

                // Do nothing
            }
            return isRooted;
        }

        /**
         * Checks whether given package is installed on device
         * @param packagename Name of package to search for
         * @param context Context of application
         * @return true if package is installed else false
         */
        static bool IsPackageInstalled(String packagename, Context context)
        {
            // Returns true when the package manager finds the package. Only NameNotFoundException
            // is caught and turned into false; other exceptions reach the caller.
            Android.Content.PM.PackageManager pm = context.PackageManager;
            try
            {
                pm.GetPackageInfo(packagename, Android.Content.PM.PackageInfoFlags.Activities);
                return true;
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException e)
            {
                Console.WriteLine("[Unify MainActivity.IsPackageInstalled] " + e.StackTrace);
            }
            return false;
        }

        #endregion
    }
}
