/*
 * Implements the Android side of IActivityHelper, registered with the Xamarin.Forms
 * DependencyService by the assembly attribute. StartActivity("OAUTH") and RefreshToken each build
 * a fresh VWOAuth2Authenticator against the selected server's connect/authorize endpoint. Both
 * route its Completed event into OAuth_Authentication, which stores the token, expiry and state in
 * AppManager, preferences and an AccountStore. The static Refresh flag and the tcs field decide
 * what that handler does next: finish a full login through App.LoginSuccessAsync, or hand true or
 * false back to a waiting RefreshToken call. The remaining methods wrap Android intents for
 * picking and viewing files, read JWT claims, check WebView cookies and forward printing and path
 * queries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using System.IO;
using System.Collections.Generic;
using lordaLix.RT;
using Android.Graphics.Drawables;
using lordaLix.Forms;
using Android.Content;
using lordaLix.Droid;
using Android.App;
using Android.Provider;
using Android.Database;
using Android.OS;
using Android.Runtime;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Utils;
using Xamarin.Forms;

using Xamarin.Auth;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using Newtonsoft.Json;
using lordaLix.RT.Library.Notification;
using System.Net.NetworkInformation;
using System.Security.Claims;
using lordaLix.UI;
using Android.Webkit;
using lordaLix.Droid.Library;
using System.IdentityModel.Tokens.Jwt;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.DSActivityHelper))]
namespace lordaLix.Droid
{
    public class DSActivityHelper : IActivityHelper
    {
        #region Declaration
        /// <summary>
        /// Set by RefreshToken and cleared by OAuth_Authentication once a result is reported. While
        /// it is true, a successful authentication resolves tcs instead of running the login flow.
        /// Being static, it is shared by every instance of this class.
        /// </summary>
        public static bool Refresh = false;
        /// <summary>
        /// Filled by OAuth_Authentication with the first stored account for this app's service, or
        /// a new one, and saved back through Acc_Store.
        /// </summary>
        public Account account;
        public AccountStore Acc_Store;
        /// <summary>
        /// Replaced by each StartActivity, RefreshToken and RefreshToken1 call, so only the newest
        /// authenticator is kept here; each one raises OAuth_Authentication on completion.
        /// </summary>
        VWOAuth2Authenticator OAuth;
        /// <summary>
        /// Created by RefreshToken and resolved in OAuth_Authentication, where TrySetResult is used
        /// so that later attempts on an already finished task are ignored.
        /// </summary>
        TaskCompletionSource<bool> tcs;
        #endregion

        public void ResetLogin()
        {


        }
        public void SetuploadAction()
        {

        }

        /// <summary>
        /// Applies MainActivity's screen orientation to the current activity for any name. Only
        /// "OAUTH" (exact, case-sensitive match) opens a screen: the authenticator's login UI,
        /// whose title gets the selected server name appended.
        /// </summary>
        [Register("ACTION_CONFIGURATION_CHANGED")]
        public void StartActivity(string ActivityName)
        {
            try
            {
                AppManager appManager = AppManager.GetAppManager();
                Activity currentActivity = Platform.CurrentActivity;
                string authUri = Path.Combine(AppManager.SelectedServer.security_url, "connect", "authorize");
                currentActivity.RequestedOrientation = MainActivity.screenorientation;
                if (ActivityName.Equals("OAUTH"))
                {
                    OAuth = new VWOAuth2Authenticator(MainActivity.ScreenOrientations, "YOUR_CLIENT_ID", "rvw.impersonate", new Uri(authUri), new Uri("https://unify.example/mob"));
                    OAuth.Title += " - " + AppManager.SelectedServer.name;

                    // Completion, successful or not, goes to OAuth_Authentication. Refresh is not
                    // set here, so a success there runs the full login path unless a refresh is
                    // still pending.
                    OAuth.Completed += OAuth_Authentication;
                    // Choosing this option in the login UI returns to MainActivity with ClearTop,
                    // which removes activities above it such as the login screen, and then shows
                    // the server list.
                    OAuth.OnMISelected += (sender, e) =>
                    {
                        try
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "OnMISelected");
                            var mainIntent = new Intent(Platform.CurrentActivity, typeof(MainActivity)).SetFlags(ActivityFlags.ClearTop);
                            currentActivity.StartActivity(mainIntent);
                            App.LaunchServerList();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    };
                    Intent intent = OAuth.GetUI(currentActivity);
                    currentActivity.StartActivity(intent);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens the system document picker limited to office documents, text, PDF and zip files.
        /// The returned task is already complete, so callers learn of the chosen file only through
        /// SuccessHandler, which is passed with the intent to MainActivity's StartActivity
        /// overload.
        /// </summary>
        public Task PickFile(EventHandler<Stream> SuccessHandler)
        {
            try
            {
                string[] mimeTypes = new string[]{
            "application/msword",
            "application/vnd.openxmlformats-officedocument.wordprocessingml.document", // .doc & .docx
            "application/vnd.ms-powerpoint",
            "application/vnd.openxmlformats-officedocument.presentationml.presentation", // .ppt & .pptx
            "application/vnd.ms-excel",
            "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", // .xls & .xlsx
            "text/plain",
            "application/pdf",
            "application/zip"};

                Intent intent = new Intent(Intent.ActionGetContent);
                intent.AddCategory(Intent.CategoryOpenable);
                if ((int)Build.VERSION.SdkInt >= 19)
                {
                    intent.SetType(mimeTypes.Length == 1 ? mimeTypes[0] : "*/*");
                    if (mimeTypes.Length > 0)
                    {
                        intent.PutExtra(Intent.ExtraMimeTypes, mimeTypes);
                    }
                }
                else
                {
                    // Older versions get one pipe-joined string with the trailing pipe cut, e.g.
                    // "text/plain|application/pdf|" becomes "text/plain|application/pdf".
                    string mimeTypesStr = "";
                    foreach (string mimeType in mimeTypes)
                    {
                        mimeTypesStr += mimeType + "|";
                    }
                    intent.SetType(mimeTypesStr.Substring(0, mimeTypesStr.Length - 1));
                }
                ((MainActivity)Platform.CurrentActivity).StartActivity(intent, SuccessHandler);
            }
            catch (Exception ex)
            {
                // Failures, such as the current activity not being a MainActivity, are only
                // logged, and the method still returns a completed task.
                AppManager.Timber.Log(LogSeverity.Error, "browseDocuments : BrowseDocuments" + ex.Message);
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Reads claims from the token without checking its signature. Besides returning the "name"
        /// claim, it stores "r_tid" and "amr" in AppManager, which makes r_tid available to
        /// IsCookieAvailable afterwards. If any of the three claims is missing, First throws, the
        /// error is logged and null is returned; r_tid may already have been set by then.
        /// </summary>
        public string GetTenantID(string token)
        {
            try
            {

                JwtSecurityToken tokens = new JwtSecurityToken(token);
                AppManager.r_tid = tokens.Claims.First(c => c.Type == "r_tid").Value;
                AppManager.amr = tokens.Claims.First(c => c.Type == "amr").Value;
                return tokens.Claims.First(c => c.Type == "name").Value;

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSActivityHelper.tenantid] Exception ", ex);
            }
            return null;
        }

        /// <summary>
        /// Sends the current OAuth account's stored access-token property as the refresh request's
        /// token. Unlike RefreshToken, it neither sets Refresh nor creates tcs, so a successful
        /// completion is handled as a login unless Refresh is already true.
        /// </summary>
        public async Task RefreshToken1()
        {
            OAuthAccount_VM OAuthAccount = AppManager.GetAppManager().OAuthAccount;
            // The authorize URI is built from the selected server, as in the other methods.
            string authUri = Path.Combine(AppManager.SelectedServer.security_url, "connect", "authorize");
            OAuth = new VWOAuth2Authenticator(MainActivity.ScreenOrientations, "YOUR_CLIENT_ID", "rvw.impersonate", new Uri(authUri), new Uri("https://unify.example/mob"));


            OAuth.Completed += OAuth_Authentication;
            await VWOAuth2AuthenticatorRefresh.RequestRefreshTokenAsync(OAuth, OAuthAccount.Properties[AppConstants.OAUTH_ACCESS_TOKEN_KEY]);
        }

        /// <summary>
        /// Acts only on an "IntentName" entry, compared case-insensitively; a null dictionary, a
        /// missing key or any other name does nothing. Errors are logged and rethrown to the
        /// caller.
        /// </summary>
        public void StartIntent(Dictionary<string, string> dataTransfer)
        {
            try
            {
                if (dataTransfer != null && dataTransfer.ContainsKey("IntentName"))
                {
                    if (dataTransfer["IntentName"].Equals("OPEN_LOG_FILE", StringComparison.OrdinalIgnoreCase))
                    {
                        var intent = new Intent(Intent.ActionView);

                        // OPEN_LOG_FILE opens the application log under internal storage as plain
                        // text in a chooser. If the file does not exist, nothing happens.
                        string filePath = Path.Combine(AppManager.StorageHelper?.InternalStorage, "Library", "application.txt");
                        if (File.Exists(filePath))
                        {
                            var file = new Java.IO.File(filePath);
                            Android.Net.Uri URI = null;
                            try
                            {
                                // The file is shared through a FileProvider content URI with a
                                // read grant, so the receiving app can open it without direct file
                                // access. A failure here surfaces as "Unable to access file".
                                URI = AndroidX.Core.Content.FileProvider.GetUriForFile(Platform.CurrentActivity.ApplicationContext, "com.norvano.droid.unify.fileprovider", file);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Unable to access file");
                            }
                            if (URI != null)
                            {
                                intent.SetDataAndType(URI, "text/plain");
                                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                                var boundIntent = Intent.CreateChooser(intent, "Open File");
                                Platform.CurrentActivity.StartActivity(boundIntent);
                            }
                        }
                    }
                    else if (dataTransfer["IntentName"].Equals("PROMPT_FILE", StringComparison.OrdinalIgnoreCase))
                    {
                        var intent = new Intent(Intent.ActionView);
                        string filePath = "";
                        // PROMPT_FILE needs a "FilePath" entry that points to an existing file;
                        // otherwise nothing is opened.
                        if (dataTransfer.ContainsKey("FilePath"))
                        {
                            filePath = dataTransfer["FilePath"].ToString();
                        }
                        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                        {
                            var file = new Java.IO.File(filePath);
                            Android.Net.Uri URI = null;
                            try
                            {
                                URI = AndroidX.Core.Content.FileProvider.GetUriForFile(Platform.CurrentActivity.ApplicationContext, "com.norvano.droid.unify.fileprovider", file);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Unable to access file");
                            }
                            if (URI != null)
                            {
                                // GetMimeType throws for a path without an extension, and that
                                // exception reaches the outer catch, where it is logged and
                                // rethrown.
                                string mimeType = GetMimeType(filePath);
                                intent.SetDataAndType(URI, mimeType);
                                intent.SetFlags(ActivityFlags.GrantReadUriPermission);
                                Platform.CurrentActivity.StartActivity(intent);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSActivityHelper.StartIntent] Exception ", ex);
                throw ex;
            }

        }



        /// <summary>
        /// Takes the text after the last dot as the extension and looks it up with a leading dot,
        /// e.g. "report.pdf" splits to ["report","pdf"] and is looked up as ".pdf". A name with no
        /// dot throws "Invalid LocalFileName", one ending in a dot throws "Invalid
        /// LocalFileExtension", and an unknown extension yields "application/octet-stream".
        /// </summary>
        public static string GetMimeType(string filePath)
        {
            string[] FileParts = filePath.Split('.');
            if (FileParts == null || FileParts.Length < 2)
            {
                throw new Exception("Invalid LocalFileName");
            }
            string extension = FileParts[FileParts.Length - 1];

            if (string.IsNullOrEmpty(extension))
            {
                throw new Exception("Invalid LocalFileExtension");
            }

            // Split has removed every dot, so the prefix is added back here before the lookup.
            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }

            string contentType;
            if (!MimeMap.Mappings.TryGetValue(extension, out contentType))
            {
                return "application/octet-stream";
            }
            return contentType;

        }

        /// <summary>
        /// Sets Refresh and a new tcs before starting the refresh request, then waits on tcs, so
        /// the result comes from OAuth_Authentication. It returns true when authentication succeeds
        /// for the same user, and false when authentication fails or the token names a different
        /// user than the one stored.
        /// </summary>
        public async Task<bool> RefreshToken()
        {
            try
            {
                tcs = new TaskCompletionSource<bool>();
                Refresh = true;
                OAuthAccount_VM OAuthAccount = AppManager.GetAppManager().OAuthAccount;
                string authUri = Path.Combine(AppManager.SelectedServer.security_url, "connect", "authorize");
                OAuth = new VWOAuth2Authenticator(MainActivity.ScreenOrientations, "YOUR_CLIENT_ID", "rvw.impersonate", new Uri(authUri), new Uri("https://unify.example/mob"));
                OAuth.Completed += OAuth_Authentication;
                await VWOAuth2AuthenticatorRefresh.RequestRefreshTokenAsync(OAuth, " ");
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSActivityHelper.RefreshToken] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds an authorize URL for a token request that carries the saved "State" preference
        /// and the tenant id from GetTenantID, then asks the WebView CookieManager for its cookies.
        /// A cookie string is returned only when it splits on ';' into more than one part: "a=1;
        /// b=2" is returned, while "a=1" gives null. No cookies, or any exception, also give null.
        /// </summary>
        public async Task<string> IsCookieAvailable()
        {
            try
            {
                string responseUri = $"{AppManager.SelectedServer.security_url}/connect/authorize?client_id=YOUR_CLIENT_ID&redirect_uri=https%3A%2F%2Funify.example%2Fmob&scope=rvw.impersonate&response_type=token&state={AppManager.PrefManager.Get("State").ToString()}&acr_values=tenant%3A{AppManager.r_tid}";
                String NORVANO_COOKIES_IN_WEBVIEW = CookieManager.Instance.GetCookie(new Uri(responseUri).ToString());
                if (NORVANO_COOKIES_IN_WEBVIEW != null)
                {
                    if (NORVANO_COOKIES_IN_WEBVIEW.Split(';').Length > 1)
                        return NORVANO_COOKIES_IN_WEBVIEW;
                    else
                        return null;
                }
            }
            catch (Exception ex)
            { }
            return null;

        }


        /// <summary>
        /// Handles every authenticator completion. Because it is async void, callers do not await
        /// it and failures are only logged by the outer catch; a failure before tcs is resolved
        /// leaves a waiting RefreshToken unanswered.
        /// </summary>
        private async void OAuth_Authentication(object sender, AuthenticatorCompletedEventArgs e)
        {
            try
            {
                if (e.IsAuthenticated)
                {
                    // The expiry is computed from the device clock. When automatic date and time
                    // is off, the user is warned by a toast and a snackbar and the condition is
                    // logged, but the login still continues.
                    if (Android.Provider.Settings.Global.GetInt(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Global.AutoTime) == 1)
                    {
                        AppManager.Timber.Log(LogSeverity.Info, " [DSActivityHelper.OAuth_Authentication]:: Automatic Time & Date is Enabled");
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(Platform.CurrentActivity, "Automatic Time & Date is Disabled", Android.Widget.ToastLength.Long).Show();
                        AppManager.Timber.LogStringWithSnackBar("[DSActivityHelper.OAuth_Authentication]:: Automatic Time & Date is Disabled");
                        AppManager.Timber.Log(LogSeverity.Error, "[DSActivityHelper.OAuth_Authentication]:: Automatic Time & Date is Disabled");
                    }
                    // The expiry ticks are the current time plus the expires-in value, and the
                    // OAuthAccount_VM set next carries them as ExpiryTime.
                    double Ticks = ConvertDateTimeToTicks(DateTime.Now, e.Account.Properties);
                    string Ticks_String = Ticks.ToString();

                    AppManager.GetAppManager().OAuthAccount = new OAuthAccount_VM(e.Account.Username, e.Account.Properties) { ExpiryTime = Ticks };

                    string AccountInfo = $"{e.Account.Username}~{AppManager.GetAppManager().GetUserContext().Accesstoken}~{AppManager.GetAppManager().GetUserContext().TokenType}~{e.Account.Properties[AppConstants.OAUTH_EXPIRY_TIME_MS_KEY]}~{Ticks.ToString()}";

                    // The "name" claim from the current access token is the username that is
                    // compared with the stored account and saved below. This call also refreshes
                    // AppManager.r_tid and amr.
                    var username = GetTenantID(AppManager.GetAppManager().GetUserContext().Accesstoken);
                    // The state is saved for IsCookieAvailable, which puts it into its authorize
                    // URL.
                    AppManager.PrefManager.AddOrUpdate("State", e.Account.Properties["state"]);
                    AppManager.PrefManager.AddOrUpdate("ExpiryTimeTicks", Ticks_String);
                    AppManager.Timber.Log(LogSeverity.Info, $"[DSActivityHelper.OAuth_Authenticator]: Expiry In Ticks {Ticks_String}");
                    // When the key store holds a username that differs from the one just signed in
                    // (compared case-insensitively), the stored account is deleted and the local
                    // database runs DEL_ONLINE_BPC on the last login details before continuing.
                    if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("Username")) && !username.Equals(AppManager.KeyStoreManager.Get_AccountInfo("Username"), StringComparison.OrdinalIgnoreCase))
                    {
                        DependencyService.Get<IKeyStoreManager>().DeleteAccountStore();
                        await lordaLix.RT.Library.LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "DEL_ONLINE_BPC");
                        // tcs may already hold a result here, so only a pending refresh is
                        // resolved.
                        tcs?.TrySetResult(false);
                    }

                    try
                    {
                        // The account is keyed by the application's name as its service. The first
                        // match is updated or a new account is created, and a storage failure is
                        // only logged so that the login continues.
                        Acc_Store = AccountStore.Create(Android.App.Application.Context, "Y29tLnJhbWNvLnZ3LnVuaWZ5");

                        account = Acc_Store.FindAccountsForService(Android.App.Application.Context.ApplicationInfo.Name).FirstOrDefault();
                        if (account == null)
                            account = new Account();
                        account.Username = username;
                        account.Properties["AccessToken"] = AppManager.GetAppManager().GetUserContext().Accesstoken;
                        account.Properties["TokenType"] = AppManager.GetAppManager().GetUserContext().TokenType;
                        account.Properties["ExpiryTime"] = e.Account.Properties[AppConstants.OAUTH_EXPIRY_TIME_MS_KEY];
                        account.Properties["ExpiryTimeTicks"] = Ticks_String;
                        account.Properties["State"] = e.Account.Properties["state"];
                        Acc_Store.Save(account, Android.App.Application.Context.ApplicationInfo.Name);
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber?.Log($"[DSActivityHelper]OAuth_Authentication - AccountStore Storage {ex.Message}");
                    }
                    // Without a pending refresh this is an interactive login. Auto login is turned
                    // off, the export path is set from ExportFileType with "csv" as the fallback,
                    // and the app's login-success flow runs.
                    if (!Refresh)
                    {
                        AppManager.AutoLogin = false;
                        if (AppManager.ExportFileType != null)
                        {
                            AppManager.CSVFilePath = FileAccessHelper.GetCSVFilePath("DBExport", AppManager.ExportFileType);
                        }
                        else
                        {
                            AppManager.CSVFilePath = FileAccessHelper.GetCSVFilePath("DBExport", "csv");
                        }
                        await App.LoginSuccessAsync();
                    }
                    else
                    {
                        AppManager.Timber?.Log(LogSeverity.Info, "[DSActivityHelper] OAuth_authentication - Refresh Call");
                        // If the user-change branch above already resolved tcs with false, this
                        // call has no effect and RefreshToken still returns false.
                        tcs?.TrySetResult(true);
                        Refresh = false;
                    }
                    Ticks_String = null;
                    username = null;
                }
                else
                {
                    // A completion without authentication clears the account, reports false to any
                    // pending refresh, and resets Refresh so that the next success is treated as a
                    // login.
                    AppManager.GetAppManager().OAuthAccount = null;
                    if (tcs != null)
                        tcs?.TrySetResult(false);
                    Refresh = false;
                }

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "DSActivityHelper.OAuth_Authentication: " + ex?.ToString());
            }
        }

        /// <summary>
        /// The cast yields null when the current activity is not a MainActivity; the resulting
        /// exception is logged and nothing else happens.
        /// </summary>
        public void DisableScreenShot()
        {
            try
            {
                (Platform.CurrentActivity as MainActivity).DisableScreenShot();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSActivityHelper.DisableScreenShot] Exception ", ex);
            }
        }

        /// <summary>
        /// Reads the expiry property as a whole number of seconds, adds it to DateTime.Now and
        /// returns the result in .NET ticks (100-nanosecond units). For "3600", the result is the
        /// current time's ticks plus 36,000,000,000.
        /// </summary>
        public double ConvertDateTimeToTicks(DateTime now, Dictionary<string, string> Properties)
        {
            int expiresInSeconds = 2000;
            int.TryParse(Properties[AppConstants.OAUTH_EXPIRY_TIME_MS_KEY].ToString(), out expiresInSeconds);
            DateTime ExpiryTime = DateTime.Now.Add(new TimeSpan(0, 0, expiresInSeconds));
            return ExpiryTime.Ticks;
        }

        /// <summary>
        /// Returns whatever MainActivity.PrintContext provides, typed as object for the shared
        /// interface.
        /// </summary>
        public object GetPrinterService()
        {
            return MainActivity.PrintContext();
        }

        public string GetDirectoryName(string path)
        {
            return FileAccessHelper.GetDirectoryName(path);
        }
    }
}
