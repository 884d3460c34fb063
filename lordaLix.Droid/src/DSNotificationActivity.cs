/*
 * Receives taps on push notifications and their action buttons, cancels the tapped notification,
 * and decides whether to run the action at once or hand it to MainActivity. For an action button,
 * the TargetService extra is parsed into a Notification_VM in one of three layouts chosen by the
 * Version extra. The model runs through Notification_Manager.Execute if the notified user is
 * already signed in, or if a restored login holds an unexpired token. Otherwise it is parked in
 * AppManager.FCM_ACTION_SVC and MainActivity is brought forward. Content taps store a TargetPage
 * message in AppManager.FCM_Notify instead.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Android.Provider.Settings;
using Application = Android.App.Application;
using Color = Android.Graphics.Color;
using Intent = Android.Content.Intent;
using Path = System.IO.Path;
using lordaLix.RT;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Utils;
using Xamarin.Auth;
using lordaLix.RT.Library.LocalModels;

namespace lordaLix.Droid
{
    /// <summary>
    /// The translucent theme, exclusion from recents and empty task affinity let this activity
    /// start from a notification without showing a window of its own or leaving an entry in the
    /// recents list.
    /// </summary>
    [Activity(Label = "Norvano Unify", Theme = "@android:style/Theme.Translucent", ExcludeFromRecents = true, TaskAffinity = "", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class DSNotificationActivity : Activity
    {
        private NotificationCompat.Builder mBuilder;
        /// <summary>
        /// Replaced by a fresh model in OnCreate for each action tap. It carries the parsed request
        /// into Notification_Manager.Execute, and its Success_Response is read afterwards.
        /// </summary>
        private Notification_VM Objvm = new Notification_VM();
        public Dictionary<string, string> NotificationTarget = new Dictionary<string, string>();

        /// <summary>
        /// Used only to post a local notification that reports an action's outcome under the same
        /// message number.
        /// </summary>
        private FCMFirebaseMessagingService FCM_Service = new FCMFirebaseMessagingService();
        private string sResponse = string.Empty;

        /// <summary>
        /// Because OnCreate is async void, Android regains control at the first pending await. Any
        /// exception thrown later in the method still lands in the outer catch, which only cancels
        /// the notification and writes to the console.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string tmpUrl = string.Empty;
            // Declared outside the try so the catch can cancel the same notification id.
            int Ntf_MessageNo = 0;
            try
            {
                if (Intent.Extras != null && !Intent.Extras.IsEmpty)
                {
                    // Remembers which user the push was addressed to. The later branches compare
                    // it with the current user context before running anything.
                    AppManager.FCM_User = Intent.Extras.GetString("user");
                    // The message number arrives as a string extra and doubles as the Android
                    // notification id, so cancelling it removes the tapped notification. A missing
                    // extra converts to 0, and non-numeric text throws into the outer catch.
                    Ntf_MessageNo = Convert.ToInt32(Intent.Extras.GetString("messageno"));
                    var nManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                    nManager.Cancel(Ntf_MessageNo);
                    // GetBoolean returns false when the Content extra is absent, so such a tap is
                    // handled as an action button.
                    bool IsContent_clk = Intent.Extras.GetBoolean("Content");
                    Console.WriteLine("[DSNotificationActivity.OnCreate] : IsContent_clk=" + IsContent_clk.ToString());
                    if (!IsContent_clk)
                    {
                        Objvm = new Notification_VM();
                        // RemoteInput results exist only when the action carried an inline reply
                        // field. Otherwise Remarks becomes an empty string.
                        var resultIntent = AndroidX.Core.App.RemoteInput.GetResultsFromIntent(Intent);
                        Objvm.Remarks = resultIntent?.GetCharSequence("key_text_reply") ?? string.Empty;
                        Objvm.FCM_MsgNo = Convert.ToString(Ntf_MessageNo);
                        Objvm.ActionType = Intent.Extras.GetString("ActionType");
                        Objvm.ActionID = Intent.Extras.GetString("ActionId");
                        // The intent's action string is kept as ActionLabel, which later titles
                        // the local notification that reports the result.
                        Objvm.ActionLabel = Intent.Action.ToString();
                        // A tap without an ActionId goes no further than cancelling the
                        // notification; OnResume then closes the activity.
                        if (!string.IsNullOrEmpty(Objvm.ActionID))
                        {
                            Console.WriteLine("[DSNotificationActivity.OnCreate] : Action ID =" + Objvm.ActionID + " Action Type = " + Objvm.ActionType);
                            if (Intent.Extras.GetString("TargetService") != null)
                            {
                                // Version 1.1: TargetService is a JSON array, and the object whose
                                // acnid equals ActionID, ignoring case, is used. Example: for
                                // [{"acnid":"a1","svc":"S1"},{"acnid":"A2","svc":"S2","x":"1"}]
                                // and ActionID "a2", the second object matches. Svc becomes "S2"
                                // and the dictionary ends with x, m_sys_acnid and m_sys_rem.
                                if (!string.IsNullOrEmpty(Intent.Extras.GetString("Version")) && Intent.Extras.GetString("Version").Equals("1.1"))
                                {
                                    JArray TargetServiceLst = JArray.Parse(Intent.Extras.GetString("TargetService"));
                                    if (TargetServiceLst != null)
                                    {
                                        foreach (JObject dt in TargetServiceLst)
                                        {
                                            if (Objvm.ActionID.Equals(dt.GetValue("acnid").ToString(), StringComparison.OrdinalIgnoreCase))
                                            {
                                                Objvm.NotificationDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(dt.ToString());
                                                // Add throws if the payload object already has an
                                                // m_sys_acnid or m_sys_rem key, which ends in the
                                                // outer catch.
                                                Objvm.NotificationDict.Add("m_sys_acnid", Objvm.ActionID);
                                                Objvm.NotificationDict.Add("m_sys_rem", Objvm.Remarks);
                                                // cmp, svc and seg move onto Cmp, Svc and Segment
                                                // and are removed, and acnid is dropped after
                                                // matching. Only the request fields plus the action
                                                // id and reply remain in the dictionary.
                                                if (Objvm.NotificationDict.ContainsKey("cmp"))
                                                {
                                                    Objvm.Cmp = Objvm.NotificationDict["cmp"];
                                                    Objvm.NotificationDict.Remove("cmp");
                                                }
                                                if (Objvm.NotificationDict.ContainsKey("acnid"))
                                                {
                                                    Objvm.NotificationDict.Remove("acnid");
                                                }
                                                if (Objvm.NotificationDict.ContainsKey("svc"))
                                                {
                                                    Objvm.Svc = Objvm.NotificationDict["svc"];
                                                    Objvm.NotificationDict.Remove("svc");
                                                }
                                                if (Objvm.NotificationDict.ContainsKey("seg"))
                                                {
                                                    Objvm.Segment = Objvm.NotificationDict["seg"];
                                                    Objvm.NotificationDict.Remove("seg");
                                                }
                                                // Stops at the first match, so later objects with
                                                // the same acnid are ignored.
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if (!string.IsNullOrEmpty(Intent.Extras.GetString("Version")) && Intent.Extras.GetString("Version").Equals("1.2"))
                                {
                                    JArray TargetServiceLst = JArray.Parse(Intent.Extras.GetString("TargetService"));

                                    if (TargetServiceLst != null)
                                    {
                                        foreach (JObject dt in TargetServiceLst)
                                        {
                                            Objvm.NotificationDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(dt.ToString());
                                            // Example:
                                            // {"di_acnid":"apId","di_rem":"note","svc":"S","k":"v"}
                                            // with ActionID "A1" and reply "ok" becomes
                                            // {"k":"v","apId":"A1","note":"ok"}, with Svc "S".
                                            if (Objvm.NotificationDict.ContainsKey("di_acnid") && !string.IsNullOrEmpty(Objvm.NotificationDict["di_acnid"]))
                                            {
                                                // The indexer sets or overwrites the named key, so a
                                                // payload may already contain it. Only the fallback
                                                // Add calls throw on an existing key.
                                                Objvm.NotificationDict[Objvm.NotificationDict["di_acnid"]] = Objvm.ActionID;
                                                Objvm.NotificationDict.Remove("di_acnid");
                                            }
                                            else
                                            {
                                                Objvm.NotificationDict.Add("m_sys_acnid", Objvm.ActionID);
                                            }
                                            if (Objvm.NotificationDict.ContainsKey("di_rem") && !string.IsNullOrEmpty(Objvm.NotificationDict["di_rem"]))
                                            {
                                                Objvm.NotificationDict[Objvm.NotificationDict["di_rem"]] = Objvm.Remarks;
                                                Objvm.NotificationDict.Remove("di_rem");
                                            }
                                            else
                                            {
                                                Objvm.NotificationDict.Add("m_sys_rem", Objvm.Remarks);
                                            }
                                            if (Objvm.NotificationDict.ContainsKey("cmp"))
                                            {
                                                Objvm.Cmp = Objvm.NotificationDict["cmp"];
                                                Objvm.NotificationDict.Remove("cmp");
                                            }
                                            if (Objvm.NotificationDict.ContainsKey("acnid"))
                                            {
                                                Objvm.NotificationDict.Remove("acnid");
                                            }
                                            if (Objvm.NotificationDict.ContainsKey("svc"))
                                            {
                                                Objvm.Svc = Objvm.NotificationDict["svc"];
                                                Objvm.NotificationDict.Remove("svc");
                                            }
                                            if (Objvm.NotificationDict.ContainsKey("seg"))
                                            {
                                                Objvm.Segment = Objvm.NotificationDict["seg"];
                                                Objvm.NotificationDict.Remove("seg");
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other or missing Version: TargetService is a single JSON
                                    // object, and the action id and reply go under ActionId and
                                    // Remarks. Segment is always set to Sseg; any seg or acnid key
                                    // is not removed and stays in the dictionary.
                                    Objvm.NotificationDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(Intent.Extras.GetString("TargetService"));
                                    Objvm.NotificationDict.Add("ActionId", Objvm.ActionID);
                                    Objvm.NotificationDict.Add("Remarks", Objvm.Remarks);
                                    if (Objvm.NotificationDict.ContainsKey("cmp"))
                                    {
                                        Objvm.Cmp = Objvm.NotificationDict["cmp"];
                                        Objvm.NotificationDict.Remove("cmp");
                                    }
                                    if (Objvm.NotificationDict.ContainsKey("svc"))
                                    {
                                        Objvm.Svc = Objvm.NotificationDict["svc"];
                                        Objvm.NotificationDict.Remove("svc");
                                    }

                                    Objvm.Segment = "Sseg";
                                }

                                // With the master page loaded, the action runs here only when the
                                // notified user matches the current user context, compared
                                // ignoring case. For any other user nothing further happens.
                                if (AppManager.IsMasterPageLoaded)
                                {
                                    if (AppManager.FCM_User.Equals(AppManager.GetAppManager().GetUserContext().User, StringComparison.OrdinalIgnoreCase))
                                    {
                                        try
                                        {
                                            Console.WriteLine("[DSNotificationActivity.OnCreate] : Invoking Notification Service");
                                            await Notification_Manager.Execute(Objvm);
                                            // An empty Success_Response posts nothing. Either way
                                            // the method returns without opening MainActivity.
                                            if (!string.IsNullOrEmpty(Objvm.Success_Response))
                                            {
                                                AppManager.Service_response = true;
                                                FCM_Service.LocalNotification(Objvm.ActionLabel, Objvm.Success_Response, Objvm.FCM_MsgNo);
                                            }
                                            return;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed call is reported through the same local
                                            // notification, with the exception message as its
                                            // text.
                                            FCM_Service.LocalNotification(Objvm.ActionLabel, ex.Message, Objvm.FCM_MsgNo);
                                            return;
                                        }
                                    }
                                }
                                else if (!MainActivity.bMainActivityStarted)
                                {
                                    AppManager.IsOnlineLogin = true;
                                    Console.WriteLine("[DSNotificationActivity.OnCreate] Fet Online Login");
                                    LoginHistory OLogHstry = new RT.Library.Models.LoginHistory();
                                    OLogHstry.server_id = AppManager.SelectedServer.id;
                                    // FET_ONLINE_LOGIN fills OLogHstry in place for the selected
                                    // server. An empty last_user_defaults skips the whole context
                                    // rebuild, leaving whatever context AppManager already holds.
                                    await LocalDBHelper.ExecuteOnDBAsync(OLogHstry, "FET_ONLINE_LOGIN", null);
                                    Console.WriteLine("[DSNotificationActivity.OnCreate] Fet Online Login Ends");
                                    if (!(string.IsNullOrEmpty(OLogHstry.last_user_defaults)))
                                    {
                                        Console.WriteLine("[DSNotificationActivity.OnCreate] UserDefaults Not Null");
                                        lordaLix.RT.Context ctx = new lordaLix.RT.Context();
                                        // last_user_defaults is JSON with userid and a userdef
                                        // object whose rn, oid and lid fill Role, Ouinstance and
                                        // Language, all read ignoring case. Absent or empty values
                                        // leave the context defaults. Example:
                                        // {"userid":"u1","userdef":{"rn":"R","oid":"2","lid":"1"}}
                                        // gives User u1, Role R, Ouinstance 2 and Language 1.
                                        JObject jsoLogHstry = JObject.Parse(OLogHstry.last_user_defaults);
                                        if (jsoLogHstry.GetValue("userid", StringComparison.OrdinalIgnoreCase) != null)
                                        {
                                            ctx.User = jsoLogHstry.GetValue("userid", StringComparison.OrdinalIgnoreCase).ToString();
                                            Console.WriteLine("[DSNotificationActivity.OnCreate] User=" + ctx.User);
                                        }
                                        if (jsoLogHstry.GetValue("userdef", StringComparison.OrdinalIgnoreCase) != null)
                                        {
                                            JObject jsoUserDefs = (JObject)jsoLogHstry.GetValue("userdef", StringComparison.OrdinalIgnoreCase);
                                            if (jsoUserDefs.GetValue("rn", StringComparison.OrdinalIgnoreCase) != null && !string.IsNullOrEmpty(jsoUserDefs.GetValue("rn", StringComparison.OrdinalIgnoreCase).ToString()))
                                            {
                                                ctx.Role = jsoUserDefs.GetValue("rn", StringComparison.OrdinalIgnoreCase).ToString();
                                            }
                                            if (jsoUserDefs.GetValue("oid", StringComparison.OrdinalIgnoreCase) != null && !string.IsNullOrEmpty(jsoUserDefs.GetValue("oid", StringComparison.OrdinalIgnoreCase).ToString()))
                                            {
                                                ctx.Ouinstance = Convert.ToInt32(jsoUserDefs.GetValue("oid", StringComparison.OrdinalIgnoreCase).ToString());
                                            }
                                            if (jsoUserDefs.GetValue("lid", StringComparison.OrdinalIgnoreCase) != null && !string.IsNullOrEmpty(jsoUserDefs.GetValue("lid", StringComparison.OrdinalIgnoreCase).ToString()))
                                            {
                                                ctx.Language = Convert.ToInt32(jsoUserDefs.GetValue("lid", StringComparison.OrdinalIgnoreCase).ToString());
                                            }
                                            Console.WriteLine("[DSNotificationActivity.OnCreate] role=" + ctx.Role + " OU=" + ctx.Ouinstance.ToString() + " LangID=" + ctx.Language.ToString());
                                        }
                                        // The token and token type come from the key store only
                                        // when a token is stored. Without one, the context has no
                                        // access token and the direct call further down is
                                        // skipped.
                                        if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                                        {
                                            ctx.Accesstoken = AppManager.KeyStoreManager.Get_AccountInfo("AccessToken");
                                            ctx.TokenType = AppManager.KeyStoreManager.Get_AccountInfo("TokenType");
                                            Console.WriteLine("[DSNotificationActivity.OnCreate] AuthType=" + ctx.TokenType);
                                        }
                                        // Hands the rebuilt context to AppManager. The user and
                                        // token checks below read it back through
                                        // GetAppManager().GetUserContext().
                                        AppManager.GetAppManager(ctx);
                                        AppManager.SetActivityHelper(new DSActivityHelper());
                                        AppManager.SelectedServer.service_url = AppManager.SelectedServer.base_url;
                                        // Path.Combine with one argument returns it unchanged, so
                                        // this is plain concatenation: a base_url ending in /app/
                                        // gives /app/./../security.
                                        AppManager.SelectedServer.security_url = Path.Combine(AppManager.SelectedServer.base_url + "./../security");
                                        // Each URL is whitelisted only when non-empty. An empty
                                        // base_url therefore leaves service_url out, but
                                        // security_url, being at least ./../security, is still
                                        // added.
                                        if (!string.IsNullOrEmpty(AppManager.SelectedServer.service_url))
                                        {
                                            WhitelistHelper.AddUrlToWhitelist(AppManager.SelectedServer.service_url);
                                        }
                                        if (!string.IsNullOrEmpty(AppManager.SelectedServer.security_url))
                                        {
                                            WhitelistHelper.AddUrlToWhitelist(AppManager.SelectedServer.security_url);
                                        }
                                        // The OAuth account is built from the restored token. Its
                                        // ExpiryTime is then overwritten from the ExpiryTimeTicks
                                        // preference; if that preference cannot be parsed, the
                                        // error is only logged and whatever the constructor set
                                        // remains.
                                        Dictionary<string, string> properties = new Dictionary<string, string>();
                                        properties[AppConstants.OAUTH_ACCESS_TOKEN_KEY] = ctx.Accesstoken;
                                        properties[AppConstants.OAUTH_TOKEN_TYPE_KEY] = ctx.TokenType;
                                        properties[AppConstants.OAUTH_EXPIRY_TIME_MS_KEY] = "10000";
                                        AppManager.GetAppManager().OAuthAccount = new RT.Library.Utils.OAuthAccount_VM(ctx.User, properties);
                                        try
                                        {
                                            Console.WriteLine("[DSNotificationActivity.OnCreate] ExpiryTimeTicks" + AppManager.PrefManager.Get("ExpiryTimeTicks").ToString());
                                            AppManager.GetAppManager().OAuthAccount.ExpiryTime = double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString());
                                        }
                                        catch (Exception f)
                                        {
                                            Console.WriteLine("[DSNotificationActivity.OnCreate] FormatException " + f.Message);
                                        }
                                    }

                                    // The action runs directly only when the restored user
                                    // matches, a token exists and ExpiryTimeTicks is later than
                                    // DateTime.Now.Ticks. If the user matches but there is no
                                    // token, or it has expired, the model is parked for
                                    // MainActivity. For a different user nothing further happens.
                                    if (AppManager.FCM_User.Equals(AppManager.GetAppManager().GetUserContext().User, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrEmpty(AppManager.GetAppManager().GetUserContext().Accesstoken))
                                        {
                                            // ExpiryTimeTicks is read as a tick count and compared
                                            // with local DateTime.Now ticks. A value double.Parse
                                            // cannot read throws into the outer catch.
                                            if (double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString()) > DateTime.Now.Ticks)
                                            {
                                                try
                                                {
                                                    Console.WriteLine("[DSNotificationActivity.OnCreate] Invoking Notification Service Starts..");
                                                    await Notification_Manager.Execute(Objvm);
                                                    if (!string.IsNullOrEmpty(Objvm.Success_Response))
                                                    {
                                                        AppManager.Service_response = true;
                                                        FCM_Service.LocalNotification(Objvm.ActionLabel, Objvm.Success_Response, Objvm.FCM_MsgNo);
                                                    }
                                                    return;
                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine("[DSNotificationActivity.OnCreate] : Notification Service Exception " + ex.Message);
                                                    FCM_Service.LocalNotification(Objvm.ActionLabel, ex.Message, Objvm.FCM_MsgNo);
                                                    return;
                                                }
                                            }
                                        }
                                        // The model is parked in AppManager.FCM_ACTION_SVC.
                                        // ReorderToFront brings an existing MainActivity forward
                                        // rather than stacking a new copy.
                                        AppManager.FCM_ACTION_SVC = Objvm;
                                        Intent mainActivityIntent = new Intent(Application.Context, typeof(MainActivity)).SetFlags(ActivityFlags.ReorderToFront);
                                        StartActivity(mainActivityIntent);
                                    }
                                }
                                else
                                {
                                    // MainActivity already started but master page not yet loaded:
                                    // the action is parked the same way, with no user check here.
                                    AppManager.FCM_ACTION_SVC = Objvm;
                                    Intent mainActivityIntent = new Intent(Application.Context, typeof(MainActivity)).SetFlags(ActivityFlags.ReorderToFront);
                                    StartActivity(mainActivityIntent);
                                }
                            }
                            else
                            {
                                Console.WriteLine("[DSNotificationActivity.OnCreate] : TargetService value is Null");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Content tap: the TargetPage JSON becomes an FCM_Msg in
                        // AppManager.FCM_Notify. A missing or empty TargetPage leaves everything
                        // unchanged.
                        if (!(string.IsNullOrEmpty(Intent.Extras.GetString("TargetPage"))))
                        {
                            AppManager.FCM_Notify = new FCM_Msg(JsonConvert.DeserializeObject<Dictionary<string, string>>(Intent.Extras.GetString("TargetPage")));
                            if (AppManager.IsMasterPageLoaded)
                            {
                                if (AppManager.FCM_User.Equals(AppManager.GetAppManager().GetUserContext().User, StringComparison.OrdinalIgnoreCase))
                                {
                                    // In the background, the current activity relaunches
                                    // MainActivity to the front. In the foreground no new screen
                                    // is started, and the hamburger menu page runs
                                    // CheckActivityIsOffline instead.
                                    if (AppManager.isappbackground)
                                    {
                                        Activity currentActivity = Xamarin.Essentials.Platform.CurrentActivity;
                                        Intent mainActivityIntent = new Intent(Xamarin.Essentials.Platform.CurrentActivity, typeof(MainActivity)).SetFlags(ActivityFlags.ReorderToFront);
                                        currentActivity.StartActivity(mainActivityIntent);
                                    }
                                    else
                                    {
                                        // Only a MasterDetailPage root is handled; with any other
                                        // main page, the foreground tap has no visible effect.
                                        if (Xamarin.Forms.Application.Current.MainPage is MasterDetailPage md)
                                        {
                                            await ((lordaLix.UI.HamburgerPage)md.Master).CheckActivityIsOffline();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without a loaded master page, MainActivity is opened with no
                                // user check.
                                Intent mainActivityIntent = new Intent(Application.Context, typeof(MainActivity)).SetFlags(ActivityFlags.ReorderToFront);
                                StartActivity(mainActivityIntent);
                            }
                        }
                    }
                }
                else
                {
                    // A launch with no extras opens MainActivity plainly, without ReorderToFront.
                    Intent mainActivityIntent = new Intent(Application.Context, typeof(MainActivity));
                    StartActivity(mainActivityIntent);
                    AppManager.Timber?.Log(LogSeverity.Debug, "FCM keys : Does not have anykey");
                }
            }
            catch (Exception e)
            {
                // If the failure came before the message number was read, notification id 0 is the
                // one cancelled.
                var nManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                nManager.Cancel(Ntf_MessageNo);
                Console.WriteLine("[DSNotificationActivity.OnCreate] Execption " + e.Message);
            }
        }

        /// <summary>
        /// Finishing on resume closes the translucent activity as soon as it becomes visible. This
        /// can happen while awaited work started in OnCreate is still running.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            Console.WriteLine("[DSNotificationActivity.OnResume] ");
            Finish();
        }
    }
}
