/*
 * Launcher activity that works out how the app was started and hands control to MainActivity.
 * OnCreate first parses a deep link's query into a server name and URL on AppManager, then fixes
 * the screen orientation from the physical screen size. It then handles a shortcut path segment
 * and, when the intent carries extras from a notification, cancels that notification and either
 * runs, stores or forwards the notification's action or target page. Static state on AppManager
 * and MainActivity.bMainActivityStarted decides whether MainActivity is started or the already
 * loaded master page is driven directly. OnResume starts MainActivity or finishes this activity
 * when extras are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using lordaLix.RT.Library.Models;
using Android.Runtime;
using System.Diagnostics;
using static Xamarin.Essentials.Platform;
using lordaLix.Models;
using lordaLix.RT;
using Android.Content.Res;
using lordaLix.UI;
using Xamarin.Essentials;

namespace lordaLix.Droid
{
    /// <summary>
    /// Handles the initial launch of the application and the apps's subsequent resumption from the background.
    /// </summary>
    /// <seealso cref="Android.App.Activity" />
    [Activity(Label = "Norvano Unify", Theme = "@style/MyTheme.Splash", Icon = "@drawable/ic_launcher", NoHistory = true,
        MainLauncher = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, Name = "com.norvano.droid.unify.SplashActivity")]
    [MetaData("android.app.shortcuts", Resource = "@xml/shortcuts")]
    [IntentFilter(new[] { Intent.ActionView })]
    [IntentFilter(new[] { Intent.ActionView },
           Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
           DataScheme = "android-app")]
    public class SplashActivity : Activity
    {
        // Notification view model. A fresh instance is created before each reply or button action
        // is read from the intent.
        Notification_VM Objvm = new Notification_VM();
        public Dictionary<string, string> NotificationTarget = new Dictionary<string, string>();
        public static AlertDialog.Builder builder;

        // Expected Base64 text of the signing certificate digest. CheckAppSignature compares each
        // computed digest with it as an exact string.
        private const string SIGNATURE = "2sipLA/p6rbvBzTZxIIRkoYVbsg=";


        // Static result of SetDeviceRotation: Portrait for screens with a diagonal of 6.5 inches
        // or less, Sensor above that.
        public static ScreenOrientation screenorientation;

        private AndroidX.Core.App.NotificationCompat.Builder mBuilder;

        /// <summary>
        /// Called when [create].
        /// </summary>
        /// <param name="savedInstanceState">State of the saved instance.</param>
        protected async override void OnCreate(Android.OS.Bundle savedInstanceState)
        {

            string screen = string.Empty;

            base.OnCreate(savedInstanceState);
            // Declared outside both try blocks so the outer catch can cancel the same notification
            // id. It stays 0 if the failure comes before messageno is parsed.
            int msgno = 0;
            
            try
            {              
                Android.Content.Intent intent = this.Intent;
                string intentAction = intent?.Action;
                Android.Net.Uri intentUri = intent?.Data;     
                // Only ACTION_VIEW intents that carry a data URI are parsed as deep links.
                if ((Intent != null) && (Intent.Data != null) && Intent.ActionView.Equals(intentAction) && (intentUri != null))
                {
                    try
                    {
                        // A URI without '?' makes index 1 throw, and the inner catch logs it. For
                        // example, "...?name=Demo&url=srv" yields the pairs name=Demo and url=srv.
                        string query = intentUri.ToString().Split('?')[1];
                        ServerInformation_VM serverInfo = new ServerInformation_VM();
                        foreach (string str_param in query.Split('&'))
                        {
                            // Values are not URL-decoded, and a pair without '=' throws. Names are
                            // matched case-insensitively and unknown names are ignored. A repeated
                            // name keeps its last value.
                            string[] paramArr = str_param.Split('=');
                            string param_name = paramArr[0];
                            string value = paramArr[1];
                            if (param_name.Equals("name", StringComparison.OrdinalIgnoreCase))
                                serverInfo.name = value;
                            else if (param_name.Equals("url", StringComparison.OrdinalIgnoreCase))
                                serverInfo.base_url = value;
                        }
                        // Assigned only after every pair parsed, so a failure part-way leaves the
                        // previous ServerInfo_VM untouched.
                        AppManager.ServerInfo_VM = serverInfo;
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber?.Log(lordaLix.RT.LogSeverity.Error, "[MainActivity][OnCreate] DeepLinkLaunch Exception", ex.Message);
                    }
                }
                
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(lordaLix.RT.LogSeverity.Error, "[MainActivity][OnCreate] Exception" + ex.Message);
            }
                // Runs whether or not deep-link parsing failed.
                SetDeviceRotation();

            try
            {
                // The last path segment of the launching URI is taken as a shortcut identifier and
                // kept on AppManager.Shortcut.
                if (!string.IsNullOrWhiteSpace(Intent?.Data?.LastPathSegment))
                {
                    AppManager.Shortcut = Intent?.Data?.LastPathSegment;
                    // If MainActivity is not running, it is started. Otherwise, when the master
                    // page is loaded and the segment is not "AppLink", the link is launched
                    // directly.
                    if (!MainActivity.bMainActivityStarted)
                    {
                        StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity)));

                    }

                    else if ((AppManager.IsMasterPageLoaded) && (!AppManager.Shortcut.Equals("AppLink", StringComparison.OrdinalIgnoreCase)))
                    {
                        Page p = Xamarin.Forms.Application.Current.MainPage;
                        if (p is MasterDetailPage)
                        {
                            MasterDetailPage mdPage = (MasterDetailPage)p;
                            // The segment must hold at least four '~'-separated parts, e.g.
                            // "a~b~c~d" calls LaunchFromApplink("a","b","c","d"). Fewer parts
                            // throw into the outer catch.
                            string[] shortcutParts = Intent?.Data?.LastPathSegment.Split('~');
                            await ((HamburgerPage)mdPage.Master).LaunchFromApplink(shortcutParts[0], shortcutParts[1], shortcutParts[2], shortcutParts[3]);
                        }
                    }
                    
                }
                //If others launched the intent.
                if (Intent.Extras != null && (!Intent.Extras.IsEmpty))
                {

                    // Recipient user of the notification, compared later with the signed-in user.
                    AppManager.FCM_User=Intent.Extras.GetString("user");

                    // Convert.ToInt32 returns 0 for a missing value. Non-numeric text throws into
                    // the outer catch, which then cancels id 0.
                    msgno = Convert.ToInt32(Intent.Extras.GetString("messageno"));
                    //Remove the current Notification

                    NotificationManager notificationManager = (NotificationManager)(this.GetSystemService(Context.NotificationService));
                    try
                    {
                        // A failed cancel is only logged and does not stop the action handling
                        // below.
                        notificationManager.Cancel(msgno);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[SplashActivity.OnCreate] Exception in Cancelling Notification:" + e.Message);
                    }
                    // GetBoolean returns false when "Content" is absent. False means a reply or
                    // button action, true means opening a target page.
                    bool isContent_CK =Intent.Extras.GetBoolean("Content");
                    Console.WriteLine("[SplashActivity.OnCreate] : IsContent_clk="+isContent_CK.ToString());
                    if (!isContent_CK)
                    {
                        Objvm = new Notification_VM();

                        // Receive user input from the notification
                        Bundle remoteInput = AndroidX.Core.App.RemoteInput.GetResultsFromIntent(Intent);

                        // Inline reply text typed into the notification under "key_text_reply", or
                        // empty when there is none.
                        Objvm.Remarks = remoteInput?.GetCharSequence("key_text_reply") ?? string.Empty;

                        Objvm.FCM_MsgNo = Convert.ToString(msgno);
                        Objvm.ActionType = Intent.Extras.GetString("ActionType");
                        Objvm.ActionID = Intent.Extras.GetString("ActionId");
                        // Without an ActionId nothing is run or stored for this notification.
                        if (!string.IsNullOrEmpty(Objvm.ActionID))
                        {
                            Console.WriteLine("[SplashActivity.OnCreate] : Action ID ="+Objvm.ActionID+" Action Type = "+Objvm.ActionType);
                            if (!string.IsNullOrEmpty(Intent.Extras.GetString("TargetService")))
                            {
                                // TargetService holds a JSON object of string keys to string
                                // values.
                                Objvm.NotificationDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Intent.Extras.GetString("TargetService"));

                                // Notify Server that notification is Read
                                if (AppManager.IsMasterPageLoaded)
                                {
                                    // The action runs at once only when the notification's user
                                    // matches the current user, ignoring case. A different user
                                    // causes nothing to happen.
                                    if (AppManager.FCM_User.Equals(AppManager.GetAppManager().GetUserContext().User, StringComparison.OrdinalIgnoreCase))
                                    {
                                        await Notification_Manager.Execute(Objvm);
                                    }
                                }
                                else
                                {
                                    // With the master page not yet loaded, the action is kept on
                                    // AppManager.FCM_ACTION_SVC and MainActivity is brought up
                                    // with ReorderToFront if it is not running.
                                    AppManager.FCM_ACTION_SVC = Objvm;
                                    if (!MainActivity.bMainActivityStarted)
                                    {
                                        Intent nintent = new Intent(Xamarin.Essentials.Platform.CurrentActivity, typeof(MainActivity)).SetFlags(ActivityFlags.ReorderToFront);
                                        StartActivity(nintent);
                                    }
                                }
                            }
                            else
                            {
                                Console.WriteLine("[SplashActivity.OnCreate] : TargetService value is Null");
                            }
                        }

                    }
                    else
                    {
                        // The TargetPage JSON map is wrapped in an FCM_Msg and stored on
                        // AppManager.FCM_Notify before any of the checks below.
                        AppManager.FCM_Notify = new FCM_Msg(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Intent.Extras.GetString("TargetPage")));
                        if (AppManager.IsMasterPageLoaded)
                        {
                            if (AppManager.FCM_User.Equals(AppManager.GetAppManager().GetUserContext().User, StringComparison.OrdinalIgnoreCase))
                            {
                                // Within this branch MainActivity is started only if it is not
                                // running. Otherwise the hamburger menu page is asked to run
                                // CheckActivityIsOffline.
                                if (!MainActivity.bMainActivityStarted)
                                {
                                    Intent nintent = new Intent(Xamarin.Essentials.Platform.CurrentActivity, typeof(MainActivity)).SetFlags(ActivityFlags.ReorderToFront);
                                    StartActivity(nintent);
                                }
                                else
                                {
                                    Page p = Xamarin.Forms.Application.Current.MainPage;
                                    if (p is MasterDetailPage)
                                    {
                                        MasterDetailPage mdPage = (MasterDetailPage)p;
                                        await ((HamburgerPage)mdPage.Master).CheckActivityIsOffline();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The master page is not loaded yet: FCM_Notify stays set and
                            // MainActivity is started only if it is not already running.
                            if (!MainActivity.bMainActivityStarted)
                            {
                                Intent nintent = new Intent(Xamarin.Essentials.Platform.CurrentActivity, typeof(MainActivity)).SetFlags(ActivityFlags.ReorderToFront);
                                StartActivity(nintent);
                            }
                        }
                    }
                }
                else
                {
                    StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity)));
                    AppManager.Timber?.Log(lordaLix.RT.LogSeverity.Debug, "FCM keys : Does not have anykey");
                }
            }
            catch (Exception)
            {
                // On any failure in the launch handling, the notification with id msgno is
                // cancelled (0 if parsing never reached it).
                NotificationManager notificationManager =  (NotificationManager)(this.GetSystemService(Context.NotificationService));
                notificationManager.Cancel(msgno);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // When the activity resumes with extras, it either starts MainActivity or finishes
            // itself if MainActivity is already running.
            if (Intent.Extras != null)
            {
                Console.WriteLine("[SplashActivity.OnResume] Extras Not Null ");
                if (!MainActivity.bMainActivityStarted)
                {
                    StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(MainActivity)));

                }
                else
                {
                    Finish();
                }
               
            }
        }

        // Returns true at the first signing certificate whose digest text equals SIGNATURE. It
        // returns false if none match or if any exception occurs.
        public bool CheckAppSignature(Context context)
        {
            try
            {
                foreach (Signature signature in context.PackageManager.GetPackageInfo(context.PackageName,
                    PackageInfoFlags.Signatures).Signatures)
                {
                    byte[] signatureBytes = signature.ToByteArray();
                    // "SHA" is the Java algorithm name for SHA-1. The digest is Base64-encoded
                    // with flags 0 before comparison.
                    Java.Security.MessageDigest messageDigest = Java.Security.MessageDigest.GetInstance("SHA");
                    messageDigest.Update(signature.ToByteArray());
                    String currentSignature = Base64.EncodeToString(messageDigest.Digest(), 0);

                    if (SIGNATURE.Equals(currentSignature))
                        return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        // Picks the orientation from the physical screen diagonal. For example, 1080x1920 pixels
        // at 420 dpi gives 2.57 x 4.57 inches, about 5.2 inches, so Portrait. 1600x2560 at 240 dpi
        // gives about 12.6 inches, so Sensor.
        void SetDeviceRotation()
        {
            try
            {
                DisplayMetrics metrics = new DisplayMetrics();

                WindowManager.DefaultDisplay.GetMetrics(metrics);

                // WidthPixels is an int divided by a float dpi, so this is a float division.
                float widthInches = metrics.WidthPixels / metrics.Xdpi;

                float heightInches = metrics.HeightPixels / metrics.Ydpi;

                screenorientation = ScreenOrientation.Portrait;

                if (Math.Sqrt((widthInches * widthInches) + (heightInches * heightInches)) <= 6.5)
                {
                    screenorientation = ScreenOrientation.Portrait;
                    this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                }
                else {
                    screenorientation = ScreenOrientation.Sensor;
                    this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Sensor;
                }
                // RequestedOrientation ends as Locked, which holds the orientation current at that
                // moment. Only the static field keeps the Portrait or Sensor choice. Errors are
                // swallowed, leaving the field at its previous value.
                this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Locked;

            }
            catch (Exception)
            {

            }
        }

    }
}
