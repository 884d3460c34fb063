/*
 * Builds the side drawer of a master-detail shell: it loads the user's activities and favourites,
 * shows the user name and role, and routes taps into the web page held in the detail pane.
 * Activity taps, the notification icon, context switching, push-notification targets and app links
 * each turn into a URL made of sencha_url, App.SenchaQuery_Params and a
 * "#page/component/activity/ui" fragment. VWWebPage loads that URL from the server when online, or
 * from an AI_List entry when offline. GetBPC has to run before favourites, role text or
 * notification targets can resolve, because they read ObjDetails and ObjRolesLst.
 * CheckActivityIsOffline and CloseSwitchContextPopup share the trdata notification data, and
 * logout clears cookies, shortcuts, stored accounts and database connections in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;
using Android.Webkit;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.UI.Utils;
using lordaLix.RT.Library.Models;

namespace lordaLix.UI
{
    public partial class HamburgerPage : PageBase
    {
        /// <summary>
        /// Activity entries loaded by GetBPC or handed in by CloseSwitchContextPopup; activityList
        /// shows them, favourites are matched against them by ActivityCode, and notification
        /// targets by Component and ActivityCode.
        /// </summary>
        public List<BPCDetails> ObjDetails;
        /// <summary>
        /// Roles read by GetBPC, either online or from the last saved defaults; GetRoleDescription
        /// maps a role name to its description through this list, and gives an empty string while
        /// it is null.
        /// </summary>
        ObservableCollection<Role> ObjRolesLst;
        public ObservableCollection<ActivityDO> activityData = new ObservableCollection<ActivityDO>();
        /// <summary>
        /// Favourites shown in FavouritesItemList. GetBPC may swap in a new collection instance, so
        /// every change of instance is followed by assigning ItemsSource again; the shortcut helper
        /// is given this same collection.
        /// </summary>
        public ObservableCollection<BPCDetails> HomPageFavItemListVO = new ObservableCollection<BPCDetails>();
        /// <summary>
        /// True while the favourites tab is shown; together with isMenuIconEnabled it makes a
        /// second tap on the active tab skip the swap and slide animation.
        /// </summary>
        public bool isFavIconEnabled;
        /// <summary>
        /// Last item received through the FavouriteClicked message.
        /// </summary>
        public BPCDetails selectedFavItemVO = new BPCDetails();
        /// <summary>
        /// True while the activity menu tab is shown; UserTapGestureRecognizer_Tapped keeps this
        /// flag and isFavIconEnabled opposite to each other.
        /// </summary>
        public bool isMenuIconEnabled;

        /// <summary>
        /// Text colours for the active and the idle tab icon and tab label.
        /// </summary>
        Color ACTIVE_COLOR = Color.FromHex("#FFFFFF");
        Color DEFAULT_COLOR = Color.FromHex("#A0A4A7");
        /// <summary>
        /// Holds the favourites saved in the local database as Fav_Act_List entries identified by
        /// act_code; GetBPC replaces it with a fresh instance and refills it through the
        /// GET_FAV_ACT operation.
        /// </summary>
        Fav_Act_VM ObjFav_VM;
        /// <summary>
        /// Wires every drawer control to its handler and subscribes to favourite changes; any
        /// exception during wiring is logged and then rethrown to whoever creates the page.
        /// </summary>
        public HamburgerPage()
        {
            try
            {
                InitializeComponent();
                ObjFav_VM = new Fav_Act_VM();
                // The settings, trace upload and database export entries only show when the
                // matching debug option, ServerTrace and IsExportVisible switches are on at
                // construction time.
                SettingsStack.IsVisible = AppManager.GetAppManager().GetDebugOption();
                UploadStack.IsVisible = AppManager.ServerTrace;
                DBExportStack.IsVisible = AppManager.IsExportVisible;
                lblDescription.BackgroundColor = Color.Transparent;
                lblDisplayName.BackgroundColor = Color.Transparent;
                PageUIContext = new UIContext("hrmsrmmob", "", "");
                // One recognizer serves both tab headers; UserTapGestureRecognizer_Tapped tells
                // them apart by comparing the sender with MenuIconStk and FavIconStk.
                TapGestureRecognizer UserTapGestureRecognition = new TapGestureRecognizer();
                MenuIconStk.GestureRecognizers.Add(UserTapGestureRecognition);
                FavIconStk.GestureRecognizers.Add(UserTapGestureRecognition);
                UserTapGestureRecognition.Tapped += UserTapGestureRecognizer_Tapped;

                TapGestureRecognizer ExportViewTapGestureRecognition = new TapGestureRecognizer();
                DBExportStack.GestureRecognizers.Add(ExportViewTapGestureRecognition);
                ExportViewTapGestureRecognition.Tapped += ExportGesture_Tapped;

                // The Settings, ThumbIt and Upload grids share this recognizer, and
                // SettingGridRecognizer_Tapped branches on which grid raised the tap.
                TapGestureRecognizer SettingGridRecognition = new TapGestureRecognizer();
                SettingsStack.GestureRecognizers.Add(SettingGridRecognition);
                ThumbItStack.GestureRecognizers.Add(SettingGridRecognition);
                UploadStack.GestureRecognizers.Add(SettingGridRecognition);

                SettingGridRecognition.Tapped += SettingGridRecognizer_Tapped;

                TapGestureRecognizer debugTapGestureRecognition = new TapGestureRecognizer();
                debugTapGestureRecognition.Tapped += DebugIconTapGestureReconizer_Tapped;
                DebugIcon.GestureRecognizers.Add(debugTapGestureRecognition);

                TapGestureRecognizer slLogOutTapGestureRecognition = new TapGestureRecognizer();
                slLogOut.GestureRecognizers.Add(slLogOutTapGestureRecognition);
                slLogOutTapGestureRecognition.Tapped += slLogOut_Tap_Tapped;


                TapGestureRecognizer DebugRecordImgTapGestureRecognition = new TapGestureRecognizer();
                DebugRecordImgTapGestureRecognition.Tapped += DebugRecordImgTapGestureRecognizer_Tapped;
                DebugRecordImg.GestureRecognizers.Add(DebugRecordImgTapGestureRecognition);

                activityList.ItemTapped += activityList_ItemTapped;
                FavouritesItemList.ItemTapped += FavouritesItemList_ItemTapped;

                // Runs whenever a favourite is toggled and published as "FavouriteClicked". With
                // IsFav true the item goes into the shown list, the in-memory list and the
                // INS_FAV_ACT operation; with false it is taken out of all three. Any failure,
                // including Single finding no entry or more than one, is caught and logged at Info
                // level. The shown list may therefore already have changed when the database step
                // fails.
                MessagingCenter.Subscribe<BPCDetails>(this, "FavouriteClicked", async (sender) =>
                 {
                     try
                     {
                         Context userContext = AppManager.GetAppManager().GetUserContext();
                         selectedFavItemVO = sender;
                         Fav_Act_Details objFav_Act_Details = null;
                         if (selectedFavItemVO.IsFav)
                         {
                             HomPageFavItemListVO.Add(selectedFavItemVO);
                             // The saved record ties the activity code to the current user, role
                             // and ou value from the user context, so favourites are stored per
                             // user and role.
                             objFav_Act_Details = new Fav_Act_Details { user = userContext.User, role = userContext.Role, ou = userContext.Ouinstance.ToString(), act_code = selectedFavItemVO.ActivityCode };
                             ObjFav_VM.Fav_Act_List.Add(objFav_Act_Details);
                             await LocalDBHelper.ExecuteOnDBAsync(objFav_Act_Details, "INS_FAV_ACT");

                         }
                         else
                         {
                             HomPageFavItemListVO.Remove(selectedFavItemVO);
                             // Single needs exactly one saved entry with this act code. It is read
                             // before RemoveAll, so the DEL_FAV_ACT operation still has the record
                             // to delete.
                             objFav_Act_Details = ObjFav_VM.Fav_Act_List.Single(f => f.act_code == selectedFavItemVO.ActivityCode);
                             ObjFav_VM.Fav_Act_List.RemoveAll(f => f.act_code == selectedFavItemVO.ActivityCode);
                             await LocalDBHelper.ExecuteOnDBAsync(objFav_Act_Details, "DEL_FAV_ACT");

                         }
                         // Reassigned because GetBPC may have replaced the collection instance
                         // that the list was bound to.
                         FavouritesItemList.ItemsSource = HomPageFavItemListVO;

                        // Reloads ObjFav_VM from the database after the insert or delete, then
                        // republishes the app shortcuts from the shown favourites.
                        await LocalDBHelper.ExecuteOnDBAsync(ObjFav_VM, "GET_FAV_ACT");
                         await DependencyService.Get<IShortcutHelper>().AddAppShortCuts(HomPageFavItemListVO);
                     }
                     catch (Exception ex)
                     {
                         AppManager.Timber.Log(LogSeverity.Info, "HamburgerPage.HamburgerPage" + ex.Message);
                     }
                 });

                // Opens the notification inbox in the detail web page. The BPCDetails built here
                // carries component, activity and UI names that match the URL fragment
                // "#page/notification/notificationlist/notificationlistui". The drawer closes even
                // when the detail pane is not a VWWebPage.
                TapGestureRecognizer slNotoficationTapGestureRecognizer = new TapGestureRecognizer();
                slNotificationIcon.GestureRecognizers.Add(slNotoficationTapGestureRecognizer);
                slNotoficationTapGestureRecognizer.Tapped += async (sender, e) =>
                {
                    if (Application.Current.MainPage is MasterDetailPage MaindetailPage)
                    {
                        if (MaindetailPage.Detail is VWWebPage Webview)
                        {
                            BPCDetails notify = new BPCDetails();
                            notify.Component = "notification";
                            notify.Activity = "notificationlist";
                            notify.Ilbo = "notificationlistui";
                            notify.Typename = "{'menuaction' : 'featured', 'data' : {'nodeid' : 92263, 'usergroup' : 'notificationlist', 'packagegroup' : 'notification', 'startui' : 'notificationlistui', 'aname' : 'notificationlist', 'leaf' : true, 'aid' : 2, 'isedk' : false, 'desc' : 'Notification Inbox', 'quickcode' : ''} }";
                            ((VWWebPage)MaindetailPage.Detail).LoadSenchaPage(AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params + "#page/notification/notificationlist/notificationlistui", notify);
                        }
                        MaindetailPage.IsPresented = false;
                    }
                };
                // Context switching is hidden after an offline login, but its tap handler is still
                // attached below.
                if (!AppManager.IsOnlineLogin)
                {
                    slSwitchContext.IsVisible = false;
                }
                TapGestureRecognizer slSwitchContextTapGestureRecognizer = new TapGestureRecognizer();
                slSwitchContext.GestureRecognizers.Add(slSwitchContextTapGestureRecognizer);
                slSwitchContextTapGestureRecognizer.Tapped += async (sender, e) =>
                {
                    await Launch_SwitchContext();
                };
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[HamburgerPage.constructor] Exception ", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Opens the context-switch screen in the detail web page when the device is online, or
        /// shows an alert when it is not. The returned task always completes with true, whether the
        /// page loaded, the detail pane was some other page, or an exception was logged, so callers
        /// cannot tell these cases apart.
        /// </summary>
        private Task Launch_SwitchContext()
        {
            try
            {
                if (AppManager.NetworkHelper.CheckConnectivity())
                {
                    // The as cast gives null when the detail pane is some other page, which leads
                    // to the logged branch instead of an exception.
                    VWWebPage webpage = (App.MainMasterDetailPage.Detail as VWWebPage);
                    if (webpage != null)
                    {
                        App.MainMasterDetailPage.IsPresented = false;
                        BPCDetails notify = new BPCDetails();
                        notify.Component = "context";
                        notify.Activity = "switchcontext";
                        notify.Ilbo = "switchcontextui";
                        notify.Typename = "{'menuaction' : 'featured', 'data' : {'nodeid' : 92263, 'usergroup' : 'switchcontext', 'packagegroup' : 'context', 'startui' : 'switchcontextui', 'aname' : 'switchcontext', 'leaf' : true, 'aid' : 2, 'isedk' : false, 'desc' : 'Context Switch', 'quickcode' : ''} }";
                        webpage.LoadSenchaPage(AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params + "#page/context/switchcontext/switchcontextui", notify);
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage.SwitchContext] MasterDetailPage is null.");
                    }
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Alert!", "Not Connected To Network", "OK");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[HamburgerPage.SwitchContext] Exception ", ex);
            }
            return Task.FromResult(true);
        }
        /// <summary>
        /// Exports the local database to CSV at AppManager.CSVFilePath. When that succeeds it opens
        /// the platform mail share with the CSV attached, the subject "Unify_DB_Export" and device
        /// info as the body. The busy indicator shown first is hidden at the end of the try block.
        /// </summary>
        private async void ExportGesture_Tapped(object sender, EventArgs e)
        {
            ShowBusy();
            try
            {
                // ExportDBToCSV reads the database at DBFilePath and writes to CSVFilePath; a
                // false result skips the mail step and shows an alert instead.
                bool isExported = lordaLix.RT.Library.DBExportHelper.ExportDBToCSV(AppManager.DBFilePath
                    , AppManager.CSVFilePath);

                if (isExported)
                {                    
                   {
                        Mail_VM mailvo = new Mail_VM();
                        mailvo.Sub = "Unify_DB_Export";
                        mailvo.body = DependencyService.Get<lordaLix.RT.Native.Utils.IAppDeviceInfo>().AppDeviceInfo();

                        String FilePath = AppManager.CSVFilePath;

                        // A null or empty CSV path stops the share and shows an alert, even when
                        // the export reported success.
                        if (!string.IsNullOrEmpty(FilePath))
                        {
                            var MailControl = DependencyService.Get<lordaLix.RT.Native.Utils.IMailController>();
                            MailControl.Init();
                            MailControl.Share(mailvo, FilePath);
                        }
                        else
                        {
                            await DisplayAlert("Alert", "File doesn't exist!!", "Ok");
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Alert", "Database File Not Exported.", "OK");
                }
                HideBusy();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage][SaveGesture_Tapped] Exception : ", ex);
            }
        }
        /// <summary>
        /// Handles the three debug grids that share one recognizer. Settings mails the application
        /// log file, ThumbIt opens ThumbItPage modally, and Upload sends the log to the server
        /// folder Unify_Traces. Senders that are not a Grid are ignored, and exceptions are logged
        /// rather than shown.
        /// </summary>
        private async void SettingGridRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is Grid)
                {
                    var stackType = (Grid)sender;
                    if (stackType.Equals(SettingsStack))
                    {
                        // The log is only mailed while SettingsSelection is hidden.
                        if (SettingsSelection.IsVisible != true)
                        {
                        Mail_VM mailvo = new Mail_VM();
                        mailvo.Sub = "Unify_Droid_Log_File";
                        mailvo.body = DependencyService.Get<lordaLix.RT.Native.Utils.IAppDeviceInfo>().AppDeviceInfo();


                        // This is the same application.txt file that the Upload branch below
                        // reads.
                        String filePath = AppManager.StorageHelper.InternalStorage + "/Library/application.txt";
                        if (!string.IsNullOrEmpty(filePath))
                        {
                                var MailControl = Xamarin.Forms.DependencyService.Get<lordaLix.RT.Native.Utils.IMailController>();

                                MailControl.Init();
                            MailControl.Share(mailvo, filePath);
                        }
                        else
                        {
                            DisplayAlert("Alert", "Couldn't save to file!!", "Ok");
                        }
                    }
                }
                    else if (stackType.Equals(ThumbItStack))
                    {
                        HideBusy();
                        await Navigation.PushModalAsync(new ThumbItPage());
                    }
                    else if (stackType.Equals(UploadStack))
                    {

                        // The trace file (the application log DSTimber writes) is read fully into
                        // memory and uploaded under the fixed name debug.txt. An empty response
                        // counts as a failure.
                        var debugFileContents = FileService.FileToByteArray(AppManager.StorageHelper.InternalStorage + "/Library/application.txt");
                        string UploadResponse = await FileService.UploadFile("debug.txt", ".txt", debugFileContents, "Unify_Traces");

                        if (!string.IsNullOrEmpty(UploadResponse))
                        {
                            AppManager.Timber?.LogStringWithSnackBar_Success("Trace files uploaded to Unify_Traces folder in server successfully");                            
                            AppManager.Timber.Log(LogSeverity.Info, "Trace files uploaded to server successfully");
                        }
                        else
                        {
                            AppManager.Timber?.Log(LogSeverity.Error, "Error in Debug file upload");
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[HamburgerPage.SettingGridRecognizer_Tapped] Exception ", ex);
            }
        }
        /// <summary>
        /// Turns a hex string into bytes, two digits per byte. Indices 0, 2, 4 and so on are kept,
        /// and each Substring(x, 2) is parsed in base 16, so "0A1F" gives { 0x0A, 0x1F }. The input
        /// needs an even number of hex digits: with an odd count the last Substring runs past the
        /// end and throws, and a null string throws at hex.Length.
        /// </summary>
        public static byte[] StringToByteArray(String hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        /// <summary>
        /// Switches the drawer between the activity menu and the favourites tab. Colours update on
        /// every tap of either tab, but the swap only runs when the tapped tab is not already
        /// active. The other list is then hidden and parked 500 units to the right, and the chosen
        /// list slides to X 0 over 500 ms with CubicOut. Example: on the menu tab, tapping
        /// favourites sets isFavIconEnabled true, isMenuIconEnabled false and hides activityList.
        /// </summary>
        async void UserTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (sender is StackLayout)
                {
                    var stack = (StackLayout)sender;
                    if (stack.Equals(MenuIconStk))
                    {
                        FavouriteIcon.TextColor = DEFAULT_COLOR;
                        MenuIcon.TextColor = ACTIVE_COLOR;
                        if (isMenuIconEnabled == false)
                        {
                            isMenuIconEnabled = true;
                            MenuSelection.IsVisible = true;
                            FavSelection.IsVisible = false;
                            SettingsSelection.IsVisible = false;

                            if (FavouritesItemList != null && FavouritesItemList.IsVisible)
                            {
                                FavouritesItemList.IsVisible = false;
                                isFavIconEnabled = false;
                                // Parking the hidden list off to the right makes the next
                                // TranslateTo(0, …) slide it back in from that side.
                                FavouritesItemList.TranslationX = 500;
                            }
                            activityList.IsVisible = true;
                            // TranslateTo is not awaited, so the handler returns while the slide
                            // is still running.
                            activityList.TranslateTo(0, 0, 500, Easing.CubicOut);
                        }
                    }
                    else if (stack.Equals(FavIconStk))
                    {
                        FavouriteIcon.TextColor = ACTIVE_COLOR;
                        MenuIcon.TextColor = DEFAULT_COLOR;
                        FavSelection.TextColor = ACTIVE_COLOR;
                        MenuSelection.TextColor = DEFAULT_COLOR;
                        if (isFavIconEnabled == false)
                        {
                            isFavIconEnabled = true;
                            MenuSelection.IsVisible = false;
                            FavSelection.IsVisible = true;
                            SettingsSelection.IsVisible = false;
                            if (activityList != null && activityList.IsVisible)
                            {
                                activityList.IsVisible = false;
                                isMenuIconEnabled = false;
                                activityList.TranslationX = 500;
                            }
                            FavouritesItemList.IsVisible = true;
                            FavouritesItemList.TranslateTo(0, 0, 500, Easing.CubicOut);
                        }
                    }
            }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[HamburgerPage.UserTapGestureRecognizer_Tapped] Exception ", ex);
            }
        }
        /// <summary>
        /// Counterpart of UnloadDataSource: it slides whichever list is visible back to X 0 over
        /// 500 ms, then grows the header to full size over 600 ms. The header scale is set to 0.5
        /// first, so the animation starts at half size although UnloadDataSource left it at 0.
        /// </summary>
        public async void ReloadDataSource()
        {
            if (FavouritesItemList.IsVisible) { 
            FavouritesItemList.TranslateTo(0, 0, 500, Easing.CubicOut);
            }
            else
            {
                activityList.TranslateTo(0, 0, 500, Easing.CubicOut);
            }
            HeaderAnimationGrd.Scale = 0.5;
            await HeaderAnimationGrd.ScaleTo(1, 600, Easing.Linear);

        }
        /// <summary>
        /// Moves the visible list 500 units to the right and sets the header scale to 0;
        /// ReloadDataSource animates from this state. Only one list is moved, chosen by
        /// FavouritesItemList.IsVisible.
        /// </summary>
        public void UnloadDataSource()
        {
            if (FavouritesItemList.IsVisible)
            {
                FavouritesItemList.TranslationX = 500;
            }
            else
            {
                activityList.TranslationX = 500;
            }

            HeaderAnimationGrd.Scale = 0;
        }

        /// <summary>
        /// Finds the role whose Name matches _role ignoring case and returns its Description. If
        /// the roles are not loaded the result is an empty string; if no role matches it is _role
        /// unchanged. Example: with a role { Name "Admin", Description "Administrator" }, "admin"
        /// returns "Administrator" and "guest" returns "guest". _role must not be null once roles
        /// are loaded, or ToLower throws.
        /// </summary>
        public string GetRoleDescription(string _role)
        {
            string roleDescription = string.Empty;
            if (ObjRolesLst != null)
            {
                var ObjCurrentRole = ObjRolesLst.Where(X => X.Name.ToLower() == _role.ToLower()).FirstOrDefault();
                if (ObjCurrentRole != null)
                    roleDescription = ObjCurrentRole.Description;
                else
                    return _role;
            }
            return roleDescription;
        }
        /// <summary>
        /// Loads everything the drawer shows. With CallUserDef true it fetches roles and BPC
        /// details from the server when online (throwing when there is no network), or restores the
        /// last saved ones when offline; with false it keeps the current ObjDetails. It then
        /// reloads favourites from the local database, marks the matching activities, binds both
        /// lists and sets the user name and role text. Last, it initialises each offline component
        /// from AI_List, and any exception is rethrown to the caller.
        /// </summary>
        public async Task GetBPC(bool CallUserDef = true, bool online = true)
        {
            try
            {
                if (CallUserDef)
                {
                    if (online)
                    {
                        if (Network.HasConnectivity())
                        {
                            ObjRolesLst = await SecurityHelper.GetUserDefaults();
                            ObjDetails = await SecurityHelper.GetBPCDetails("lordaLix", 0);
                            await SecurityHelper.UpdateLastLogin();
                        }
                        else
                        {
                            // Without network the exception leaves GetBPC before the lists are
                            // touched and reaches the caller through the rethrow at the end.
                            throw new Exception("Not Connected to Network");
                        }
                    }
                    else
                    {
                        // Offline, roles and activities come from the last saved login, so no
                        // network is needed.
                        ObjRolesLst = SecurityHelper.LoadLastUserDefaults();
                        ObjDetails = SecurityHelper.LoadLastBPC();
                    }
                }

                // A fresh view model on each call drops favourites held from an earlier user or
                // role, and GET_FAV_ACT fills the new empty list.
                ObjFav_VM = new Fav_Act_VM();
                ObjFav_VM.Fav_Act_List = new List<Fav_Act_Details>();

                await LocalDBHelper.ExecuteOnDBAsync(ObjFav_VM, "GET_FAV_ACT");
                // Clearing and rebinding first means the favourites tab shows empty rather than
                // stale entries when nothing is saved.
                HomPageFavItemListVO.Clear();
                FavouritesItemList.ItemsSource = HomPageFavItemListVO;

                if (ObjFav_VM.Fav_Act_List != null)
                {
                    if(ObjFav_VM.Fav_Act_List.Count>0)
                    {
                        // Keeps the activities whose ActivityCode appears among the saved act
                        // codes. The query is deferred: the foreach sets IsFav on the BPCDetails
                        // objects themselves, and ToList below runs the filter again over the same
                        // objects, so the flags carry into the new collection. Example: saved
                        // codes { "A1", "C3" } and activities A1, B2 and C3 give a list of A1 and
                        // C3, both with IsFav true.
                        var _FavBPCDetails = ObjDetails.Where(b => ObjFav_VM.Fav_Act_List.Select(f => f.act_code).Contains(b.ActivityCode));
                        foreach (BPCDetails b in _FavBPCDetails)
                        {
                            b.IsFav = true;
                        }
                        // A new collection replaces the one bound earlier, so ItemsSource is
                        // assigned again below.
                        HomPageFavItemListVO = new ObservableCollection<BPCDetails>(_FavBPCDetails.ToList());

                        await DependencyService.Get<IShortcutHelper>().AddAppShortCuts(HomPageFavItemListVO);
                        FavouritesItemList.ItemsSource = HomPageFavItemListVO;
                    }
                }
                
                // ObjDetails is a plain List, so later changes to its contents do not refresh the
                // view until ItemsSource is set again.
                activityList.ItemsSource = ObjDetails;


                //Post process to handle hamburger to set Last user role 

                AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage.GetBPC] old User - " + AppManager.GetAppManager().GetUserContext().User);
                AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage.GetBPC] Old Role - " + AppManager.GetAppManager().GetUserContext().Role);
                AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage.GetBPC] new  User - " + AppManager.UserDesc);
                AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage.GetBPC] New Roledesc - " + GetRoleDescription(AppManager.GetAppManager().GetUserContext().Role));
                lblDisplayName.Text = AppManager.UserDesc;
                // The role text uses the role in the current user context, looked up through the
                // ObjRolesLst loaded above.
                lblDescription.Text = GetRoleDescription(AppManager.GetAppManager().GetUserContext().Role);

                //Block to update Offline components
                if (AppManager.SelectedServer.AI_List.Count > 0)
                {
                    AppManager.Timber.Log(LogSeverity.Info, "B4 OfflineInit");
                    // Each AI_List entry is written into SelectedServer.component and service_name
                    // before OfflineInit runs, so those fields end up holding the last entry
                    // enumerated; CloseSwitchContextPopup later reads them to choose an offline
                    // start page. AppInitHelper.Initialize is only called while the device is
                    // online.
                    foreach (Offline_Info objOffInfo in AppManager.SelectedServer.AI_List.Values)
                    {
                        AppManager.SelectedServer.component = objOffInfo.ai_cmp;
                        AppManager.SelectedServer.service_name = objOffInfo.ai_svc;
                        await OfflineHelper.OfflineInit();
                        if(Network.HasConnectivity())
                        {
                            await AppInitHelper.Initialize();
                        }

                    }
                }
                else
                {
                    AppManager.Timber.Log(LogSeverity.Info, "ofline and AIlist is zero");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Resets both tab label colours to idle and opens DebugPage modally; failures are handed
        /// to PostProcess.
        /// </summary>
        private async void DebugIconTapGestureReconizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                FavSelection.TextColor = DEFAULT_COLOR;
                MenuSelection.TextColor = DEFAULT_COLOR;
                await Navigation.PushModalAsync(new DebugPage());

            }
            catch (Exception ex)
            {
                PostProcess(ex);
            }
        }
        //to handle signout / logout
        public async Task<bool> CheckLocationTracking()
        {
            // Stops every location tracker and then completes with true; an exception from the
            // tracker propagates to OGLogout.
            try
            {
                lordaLix.UI.Utils.LocationTracker.StopAllLocationTracking();
            }
            catch (Exception)
            {
                throw;
            }
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Asks for confirmation through an action sheet, and only the "Yes" choice logs out.
        /// PreProcess and PostProcess bracket the logout; on failure the exception is logged and
        /// handed to PostProcess(ex).
        /// </summary>
        private async void slLogOut_Tap_Tapped(object sender, EventArgs e)
        {
            try
            {
                string sResponse = await DisplayActionSheet("Do You Want To Logout", null, null, new string[] { "Yes", "No" });
                if (sResponse == "Yes")
                {
                    PreProcess();
                    await OGLogout();
                    PostProcess();

                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[HamburgerPage.slLogout_Tap_Tapped] Exception ", ex);
                PostProcess(ex);
            }
        }
        /// <summary>
        /// Ends the session in a fixed order: stop location tracking, drop the stored expiry and
        /// state preferences, reset the query string, clear WebView cookies, app shortcuts and the
        /// account key store. When online it then logs out on the server, shows the server list,
        /// deletes the saved online BPC and unregisters from push if only current-user
        /// notifications are wanted; offline it only shows the server list. Database connections
        /// are removed last, after DEL_ONLINE_BPC has used the database.
        /// </summary>
        public async Task OGLogout()
        {
            if (lordaLix.UI.Utils.LocationTracker.IsTrackerEnabled)
            {
                await CheckLocationTracking();
            }
            AppManager.PrefManager.Remove("ExpiryTimeTicks");
            AppManager.PrefManager.Remove("State");
            // Every URL this page builds is sencha_url plus SenchaQuery_Params, so resetting it to
            // "?" changes all later page loads.
            App.SenchaQuery_Params = "?";

            //Remove cookie after app logout is success
            CookieManager.Instance.RemoveSessionCookie();
            CookieManager.Instance.RemoveAllCookie();
            CookieManager.Instance.RemoveExpiredCookie();

            //Temp add for Shortcut
            AppManager.Shortcut = string.Empty;
            // Clearing the default activity means CloseSwitchContextPopup has no default page to
            // reopen afterwards.
            AppManager.Default_BpcDetails = null;
            DependencyService.Get<IShortcutHelper>().RemoveAllAppShortCuts();
            DependencyService.Get<IKeyStoreManager>().DeleteAccountStore();
            if (Network.HasConnectivity())
            {
                // A server logout failure is only logged, and the local sign-out carries on.
                try
                {
                    await ServiceExecutor.LogOut();
                }
                catch (Exception ex)
                {
                    AppManager.Timber.Log(LogSeverity.Error, "[ServiceExecutor.LogOut] Exception ", ex);
                }

                Application.Current.MainPage = new NavigationPage(new ServerListPage(true));
                //Delete online bpc from deb
                await LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "DEL_ONLINE_BPC");
                AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage.OGLogout]: DEL_ONLINE_BPC executed!");
                // Push unregistration only runs when notifications are limited to the current
                // user.
                if (AppManager.ReceiveCurrentUserNotificationOnly)
                {
                    await RNSHelper.UnRegister(AppManager.FireBaseToken, AppManager.RNS_APP_ID);
                }
                AppManager.IsLogout = true;
                App.LogoutAsync();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(new ServerListPage(false));
            }

            AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage.OGLogout]: Logout");
            AppDBConnectionFactory.RemoveAllConnections();
        }

        /// <summary>
        /// Opens a favourite by running a MenuItemClick script in the detail web page with the
        /// item's Typename, tagged with the callback id "HAMITEMCLICK", then closes the drawer.
        /// Unlike activity taps, no URL is built here. The selection is cleared afterwards so the
        /// same row can be tapped again.
        /// </summary>
        private void FavouritesItemList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // This is a direct cast, so an item that is not a BPCDetails throws and ends up in
                // PostProcess(ex).
                var itemSelected = (BPCDetails)e.Item;
                if (itemSelected == null)
                { return; }

                if (Application.Current.MainPage is MasterDetailPage MaindetailPage)
                {
                    if (MaindetailPage.Detail is VWWebPage Webview)
                    {
                        VWWebPage objWebPage = (MaindetailPage.Detail as VWWebPage);
                        PluginResult trData = new PluginResult("HAMITEMCLICK", PluginResult.Status.MenuItemClick, itemSelected.Typename);
                        trData.CallbackId = "HAMITEMCLICK";
                        objWebPage.ExecuteScript(trData.ToString());

                        MaindetailPage.IsPresented = false;
                    }
                }
                FavouritesItemList.SelectedItem = null;

            }
            catch (Exception ex)
            {
                PostProcess(ex);
            }
        }
        /// <summary>
        /// When the menu tab is not active, this marks it active, hides the favourites list, resets
        /// FavouriteIcon.Source and shows activityList. Exceptions are logged and rethrown.
        /// </summary>
        private void MenuTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!isMenuIconEnabled)
                {
                    MenuIcon.TextColor = Color.FromHex("");
                    isMenuIconEnabled = true;
                    if (FavouritesItemList != null && FavouritesItemList.IsVisible)
                    {
                        FavouritesItemList.IsVisible = false;
                        FavouriteIcon.Source = "assets/fav_disabled.png";
                        isFavIconEnabled = false;
                    }
                    activityList.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[HamburgerPage.MenuTapGestureRecognizer_Tapped] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Opens the tapped activity in the detail web page. Online activities load sencha_url +
        /// SenchaQuery_Params + "#page/Component/ActivityCode/Ilbo". Offline ones need an AI_List
        /// entry, found by the lower-cased component as key or else by scanning each entry's
        /// cmp_lst for that component. The drawer closes whenever the main page is a
        /// MasterDetailPage, even if nothing loaded, and the selection is cleared for the next tap.
        /// </summary>
        private void activityList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                var itemSelected = (BPCDetails)e.Item;
                if (itemSelected == null)
                    return;

                if (Application.Current.MainPage is MasterDetailPage MaindetailPage)
                {
                    if (MaindetailPage.Detail is VWWebPage Webview)
                    {
                        VWWebPage objWebPage = (MaindetailPage.Detail as VWWebPage);
                        if (itemSelected.IsOffline)
                        {
                            if (AppManager.SelectedServer.AI_List != null)
                            {
                                // Example: Component "HR" is looked up as key "hr", while the URL
                                // fragment keeps the original case, "#page/HR/…".
                                if (AppManager.SelectedServer.AI_List.ContainsKey(itemSelected.Component.ToLower()))
                                {
                                    AppManager.Timber.Log(" Offline URL  Value: " + AppManager.SelectedServer.AI_List[itemSelected.Component.ToLower()].sencha_url + App.SenchaQuery_Params + "#page/" + itemSelected.Component + "/" + itemSelected.ActivityCode + "/" + itemSelected.Ilbo);
                                    AppManager.Timber.Log(" Offline Component  Value: " + itemSelected.Component);

                                    objWebPage.LoadOfflineSenchaPage(AppManager.SelectedServer.AI_List[itemSelected.Component.ToLower()].sencha_url + App.SenchaQuery_Params + "#page/" + itemSelected.Component + "/" + itemSelected.ActivityCode + "/" + itemSelected.Ilbo, itemSelected, itemSelected.Component);
                                }
                                else
                                {
                                    string aicmpname = string.Empty;
                                    // Index-based scan over the dictionary's Values and Keys. Both
                                    // are read at the same index i, so the key found belongs to
                                    // the entry that matched, as long as the dictionary does not
                                    // change during the loop.
                                    for (int i = 0; i < AppManager.SelectedServer.AI_List.Count; i++)
                                    {
                                        var ofinfo = AppManager.SelectedServer.AI_List.Values.ElementAt(i);
                                        if (ofinfo != null && ofinfo.cmp_lst != null)
                                        {
                                            // Contains uses ComponentInfo's Equals, so whether a
                                            // new object with only cmp_name set counts as a match
                                            // depends on how that type defines equality.
                                            if (!ofinfo.cmp_lst.Contains(new ComponentInfo() { cmp_name = itemSelected.Component.ToLower() }))
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                aicmpname = (AppManager.SelectedServer.AI_List.Keys.ElementAt(i)).ToString();
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            AppManager.Timber.Log("Offline_Info is null, Component does not in DB ");
                                        }
                                    }
                                    AppManager.Timber.Log(" Offline aicmpname " + aicmpname);
                                    // When no entry lists the component, aicmpname stays empty and
                                    // nothing is loaded.
                                    if (!string.IsNullOrEmpty(aicmpname))
                                    {
                                        AppManager.Timber.Log(" Offline URL  Value: " + AppManager.SelectedServer.AI_List[aicmpname.ToLower()].sencha_url + App.SenchaQuery_Params + "#page/" + itemSelected.Component + "/" + itemSelected.ActivityCode + "/" + itemSelected.Ilbo);
                                        objWebPage.LoadOfflineSenchaPage(AppManager.SelectedServer.AI_List[aicmpname.ToLower()].sencha_url + App.SenchaQuery_Params + "#page/" + itemSelected.Component + "/" + itemSelected.ActivityCode + "/" + itemSelected.Ilbo, itemSelected, aicmpname);
                                    }

                                }
                            }
                            else
                            {
                                AppManager.Timber.Log("AI_List does not consist Component: " + itemSelected.Component);
                            }
                        }
                        else
                        {
                            AppManager.Timber.Log(" Online Value: " + AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params + "#page/" + itemSelected.Component + "/" + itemSelected.ActivityCode + "/" + itemSelected.Ilbo);
                            objWebPage.LoadSenchaPage(AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params + "#page/" + itemSelected.Component + "/" + itemSelected.ActivityCode + "/" + itemSelected.Ilbo, itemSelected);
                        }
                    }
                    MaindetailPage.IsPresented = false;
                }
                activityList.SelectedItem = null;

            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[HamburgerPage.activityList_ItemTapped] Exception ", ex);
            }
        }
        public event SwitchContext.DismissPopup CustomSwitchContextClicked;
        /// <summary>
        /// Runs after the context-switch popup closes, and only acts when CloseType is true and the
        /// shell is a MasterDetailPage. It disposes the current web page, puts a new VWWebPage into
        /// Detail, dismisses the popup, refreshes the role text, takes the ObjDetails passed in and
        /// rebuilds the lists through GetBPC(false, true). It then loads exactly one start page: a
        /// pending notification target, the default activity, the offline component last set by
        /// GetBPC, or the default page.
        /// </summary>
        public async Task CloseSwitchContextPopup(object sender, System.EventArgs evntargs, bool CloseType = false, List<BPCDetails> ObjDetails = null,string ErrMsg="")
        {
            try
            {
                if (CloseType && Application.Current.MainPage is MasterDetailPage mainMasterDetail)
                {
                    if (mainMasterDetail.Detail is VWWebPage Webview)
                    {
                        VWWebPage objWebPage = (mainMasterDetail.Detail as VWWebPage);

                        // The old page is disposed before it is replaced, and objWebPage is then
                        // pointed at the new instance so every load below goes to it.
                        objWebPage.Dispose();
                        mainMasterDetail.Detail = new VWWebPage();
                        objWebPage = (mainMasterDetail.Detail as VWWebPage);

                        popupLayout.DismissPopup();
                        AppManager.Timber.Log(LogSeverity.Info, "[HamburgerPage.GetBPC] New Roledesc Called");
                        lblDescription.Text = GetRoleDescription(AppManager.GetAppManager().GetUserContext().Role);

                        // this. is needed because the parameter named ObjDetails hides the field;
                        // a null argument leaves the field null.
                        this.ObjDetails = ObjDetails;

                        // This call is awaited, so the favourites and activity list are loaded
                        // before the page loads below. Passing false skips fetching roles
                        // and BPC again and keeps the ObjDetails assigned just above.
                        await GetBPC(false,true);

                        // trdata is non-null when an earlier CheckActivityIsOffline kept a
                        // notification target, for example after the user chose to switch context
                        // because the target was not permitted; the target is then tried again
                        // under the new role.
                        if (trdata != null)
                        {
                            await CheckActivityIsOffline();
                        }
                        // If tp node of the fcm notification is null or empty check if there is
                        // a default activity launched and load the activity
                        else if (AppManager.Default_BpcDetails != null)
                        {
                            // The default activity's offline URL comes from the AI_List entry
                            // keyed by its Component exactly as stored.
                            if(AppManager.Default_BpcDetails.IsOffline)
                            {
                                objWebPage.LoadOfflineSenchaPage(
                                AppManager.SelectedServer.AI_List[AppManager.Default_BpcDetails.Component].sencha_url + App.SenchaQuery_Params
                                + "#page/"
                                + AppManager.Default_BpcDetails.Component
                                + "/"
                                + AppManager.Default_BpcDetails.ActivityCode
                                + "/"
                                + AppManager.Default_BpcDetails.Ilbo
                                , null,string.Empty);
                            }
                            else
                            {
                                objWebPage.LoadSenchaPage(
                                AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params
                                + "#page/"
                                + AppManager.Default_BpcDetails.Component
                                + "/"
                                + AppManager.Default_BpcDetails.ActivityCode
                                + "/"
                                + AppManager.Default_BpcDetails.Ilbo
                                , null);
                            }
                        }
                        else if (!string.IsNullOrEmpty(AppManager.SelectedServer.component) && !string.IsNullOrEmpty(AppManager.SelectedServer.service_name))
                        {
                            // SelectedServer.component holds whatever GetBPC's offline loop left
                            // there. The URL has no "#page" fragment, so the component's own start
                            // page loads.
                            if(AppManager.SelectedServer.AI_List.ContainsKey(AppManager.SelectedServer.component.ToLower()))
                            {
                                objWebPage.LoadOfflineSenchaPage(AppManager.SelectedServer.AI_List[AppManager.SelectedServer.component.ToLower()].sencha_url
                                        + App.SenchaQuery_Params
                                , null,string.Empty);
                            }

                        }
                        else
                        {
                            // Parameterless load; what it opens is decided by VWWebPage.
                            objWebPage.LoadSenchaPage();
                        }
                        mainMasterDetail.IsPresented = false;
                    }
                    // Removing a method-group delegate matches by target and method, so this
                    // detaches this page's own handler from CustomSwitchContextClicked; it runs
                    // even when the detail pane is not a web page.
                    this.CustomSwitchContextClicked -= (CloseSwitchContextPopup);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Toggles debug recording. When recording is off, a tap turns it on. When it is on, a tap
        /// mails the lordaLix.db3 database if the device can send mail and then turns recording
        /// off, whether or not the mail could be sent.
        /// </summary>
        private void DebugRecordImgTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                lordaLix.RT.AppManager objAppManager = lordaLix.RT.AppManager.GetAppManager();
                if (objAppManager.GetDebugRecordOption())
                {
                    string sFilePath = lordaLix.RT.AppManager.GetAppManager().GetDBPath("lordaLix.db3");
                    if (sFilePath != null)
                    {
                        var MailControl = Xamarin.Forms.DependencyService.Get<lordaLix.RT.Native.Utils.IMailController>();
                        MailControl.Init();
                        MailControl.AttachFile(sFilePath, "lordaLix", "db3");
                        if (MailControl.CanSendEmail())
                        {
                            MailControl.Share(null, sFilePath);
                        }
                        else
                        {
                            AppManager.Timber.Log(LogSeverity.Error, "This device cannot send email!");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Error, "Couldn't save to file!");
                    }
                    objAppManager.SetDebugRecordOption(false);
                }
                else
                {
                    objAppManager.SetDebugRecordOption(true);
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[HamburgerPage.DebugRecordImgTapGestureRecognizer_Tapped] Exception ", ex);
            }
        }

        /// <summary>
        /// Notification data kept between calls. CheckActivityIsOffline copies FCM_Notify.data here
        /// and sets it to null on a refused or failed launch, and CloseSwitchContextPopup checks it
        /// to retry the target.
        /// </summary>
        Dictionary<string, string> trdata = null;
        /// <summary>
        /// Launches the activity named by push-notification data. It acknowledges the message,
        /// copies the data into trdata, clears FCM_Notify and reads the cmp, act and ui keys. It
        /// then looks for a matching activity, ignoring case, in ObjDetails plus NLP_BPC_Details.
        /// The first match opened in a VWWebPage returns true; no match asks whether to switch
        /// context, and every other path returns false, including exceptions, which are only
        /// logged.
        /// </summary>
        public async Task<bool> CheckActivityIsOffline()
        {
            string cmp;
            string act;
            string ui;
            List<BPCDetails> objlist = null;

            try
            {
                //If the application is launched through Notification and the launch URL is not null or empty
                //Notify Acknowledgement
                if (!String.IsNullOrEmpty(AppManager.FCM_Notify.FCM_MsgNo))
                {
                    // An acknowledgement is sent whenever a message number is present, even if the
                    // data then holds no target.
                    await RNSHelper.Notify_Acknowledge(AppManager.FCM_Notify.FCM_MsgNo);
                }

                // ReSharper disable once CompareNonConstrainedGenericWithNull
                if (AppManager.FCM_Notify.data != null)
                {
                    // The data is copied because FCM_Notify.clear() runs next; when data is null
                    // or empty, trdata keeps its previous value.
                    if (AppManager.FCM_Notify.data.Count > 0)
                    {
                        // ReSharper disable once AssignNullToNotNullAttribute
                        trdata = new Dictionary<string, string>(AppManager.FCM_Notify.data);
                    }
                }
                AppManager.FCM_Notify.clear();
                // Missing keys become empty strings, and the launch below only happens when all
                // three are present.
                cmp = trdata.ContainsKey("cmp") ? trdata["cmp"] : string.Empty;
                act = trdata.ContainsKey("act") ? trdata["act"] : string.Empty;
                ui = trdata.ContainsKey("ui") ? trdata["ui"] : string.Empty;

                AppManager.Timber.Log(LogSeverity.Info, "[HamdburgerPage.CheckActivityIsOffline]  cmp=" + cmp + ":act=" + act + ":ui=" + ui);

                if (!string.IsNullOrEmpty(cmp)
                        && !string.IsNullOrEmpty(act)
                        && !string.IsNullOrEmpty(ui))
                {
                    // NLP_BPC_Details joins the search only when it has entries; both sources are
                    // filtered on Component and ActivityCode with OrdinalIgnoreCase.
                    if (AppManager.NLP_BPC_Details.Count > 0)
                    {
                        objlist = new List<BPCDetails>();
                        objlist.AddRange(ObjDetails);
                        objlist.AddRange(AppManager.NLP_BPC_Details);
                        objlist = objlist.Where(b => b.Component.Equals(cmp, StringComparison.OrdinalIgnoreCase) && b.ActivityCode.Equals(act, StringComparison.OrdinalIgnoreCase)).ToList();

                    }
                    else
                    {
                        objlist = ObjDetails.Where(b => b.Component.Equals(cmp, StringComparison.OrdinalIgnoreCase) && b.ActivityCode.Equals(act, StringComparison.OrdinalIgnoreCase)).ToList();
                    }

                    if (objlist.Count > 0)
                    {
                        // Normally only the first match is used, because each launching branch
                        // returns. The loop moves on to a further match only when the detail pane
                        // is not a web page, and in that case trdata has already been set to null.
                        foreach (BPCDetails bPCDetails in objlist)
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "[HamdburgerPage.CheckActivityIsOffline] Component/Activity Exists in BPC List:Offline=" + bPCDetails.IsOffline);
                            if (Application.Current.MainPage is MasterDetailPage MaindetailPage)
                            {
                                if (MaindetailPage.Detail is VWWebPage Webview)
                                {
                                    VWWebPage objWebPage = (MaindetailPage.Detail as VWWebPage);

                                    if (bPCDetails.IsOffline == false)
                                    {
                                        //To append extra URL params with tp node.
                                        if (trdata != null && trdata.Count >= 0)
                                        {
                                            // Every key other than cmp, act and ui becomes a query
                                            // parameter. Example: { cmp: hr, act: leave, ui:
                                            // leaveui, id: 42, mode: view } gives param
                                            // "id=42&mode=view", in the dictionary's order. The
                                            // URL then becomes sencha_url + SenchaQuery_Params +
                                            // "&id=42&mode=view#page/hr/leave/leaveui".
                                            string param = string.Empty;
                                            foreach (string s in trdata.Keys)
                                            {
                                                if (!s.Equals("cmp", StringComparison.OrdinalIgnoreCase) &&
                                                    !s.Equals("act", StringComparison.OrdinalIgnoreCase) &&
                                                    !s.Equals("ui", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    param = param + s + "=" + trdata[s] + "&";
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(param))
                                            {
                                                // Drops the trailing "&" left by the loop.
                                                param = param.Substring(0, param.Length - 1);
                                                AppManager.Timber.Log(LogSeverity.Info, "[HamdburgerPage.CheckActivityIsOffline] LoadSenchaPage URL:" + AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params + "&" + param + "#page/" + cmp + "/" + act + "/" + ui);
                                                objWebPage.LoadSenchaPage(AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params + "&" + param + "#page/" + cmp + "/" + act + "/" + ui, null);
                                            }
                                            else
                                            {
                                                objWebPage.LoadSenchaPage(AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params + "#page/" + cmp + "/" + act + "/" + ui, null);
                                            }
                                        }
                                        else
                                        {
                                            AppManager.Timber.Log(LogSeverity.Info,
                                                "[HamdburgerPage.CheckActivityIsOffline] tp node is Null or Empty. Launching LoadSenchaPage with default URL:"
                                                + AppManager.SelectedServer.sencha_url
                                                + App.SenchaQuery_Params);

                                        }
                                        MaindetailPage.IsPresented = false;
                                        return true;
                                    }
                                    else
                                    {
                                        if (trdata != null && trdata.Count >= 0)
                                        {
                                            string param = string.Empty;
                                            // This loop reads the copied trdata, because
                                            // AppManager.FCM_Notify.data was cleared earlier in
                                            // this method.
                                            foreach (string s in trdata.Keys)
                                            {
                                                if (!s.Equals("cmp", StringComparison.OrdinalIgnoreCase) &&
                                                    !s.Equals("act", StringComparison.OrdinalIgnoreCase) &&
                                                    !s.Equals("ui", StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // ReSharper disable once AssignNullToNotNullAttribute
                                                    param = param + s + "=" + trdata[s] + "&";
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(param))
                                            {
                                                param = param.Substring(0, param.Length - 1);
                                                AppManager.Timber.Log(LogSeverity.Info,
                                                    "[HamdburgerPage.CheckActivityIsOffline] LoadOfflineSenchaPage URL:"
                                                    + AppManager.SelectedServer.sencha_url
                                                    + App.SenchaQuery_Params
                                                    + "&"
                                                    + param
                                                    + "#page/"
                                                    + cmp + "/" + act + "/" + ui);

                                                // Offline targets use the AI_List entry keyed by cmp
                                                // exactly as received, not lower-cased. A cmp that
                                                // is not a key throws KeyNotFoundException, and the
                                                // method then returns false from the catch.
                                                objWebPage.LoadOfflineSenchaPage(
                                                    AppManager.SelectedServer.AI_List[cmp].sencha_url + App.SenchaQuery_Params
                                                    + "&"
                                                    + param
                                                    + "#page/"
                                                    + cmp
                                                    + "/"
                                                    + act
                                                    + "/"
                                                    + ui, null, string.Empty);
                                            }
                                            else
                                            {
                                                AppManager.Timber.Log(LogSeverity.Info,
                                                    "[HamdburgerPage.CheckActivityIsOffline] LoadOfflineSenchaPage URL:"
                                                    + AppManager.SelectedServer.sencha_url
                                                    + App.SenchaQuery_Params
                                                    + "#page/"
                                                    + cmp + "/" + act + "/" + ui);

                                                objWebPage.LoadOfflineSenchaPage(
                                                AppManager.SelectedServer.AI_List[cmp].sencha_url + App.SenchaQuery_Params
                                                + "#page/"
                                                + cmp
                                                + "/"
                                                + act
                                                + "/"
                                                + ui, null, string.Empty);
                                            }
                                        }
                                        MaindetailPage.IsPresented = false;
                                        return true;
                                    }
                                }
                                else
                                {
                                    AppManager.Timber.Log(LogSeverity.Error, "HambargerPage.CheckActivityIsOffline : Masterpage.Detail page is not a webview");
                                    trdata = null;

                                }
                            }
                            else
                            {
                                trdata = null;
                                AppManager.Timber.Log(LogSeverity.Info, "[HambargerPage.CheckActivityIsOffline] : Masterpage is null");
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // No permitted activity matched. "Yes" opens the context switch and keeps
                        // trdata, so CloseSwitchContextPopup can retry the target. "No", or
                        // dismissing the sheet (null), drops it.
                        string sResponse = await DisplayActionSheet("Target UI Not Permitted For Current Role.Switch Context?",
                            null,
                            null,
                            new string[] { "Yes", "No" });

                        if (sResponse == "Yes")
                        {
                            PreProcess();
                            await Launch_SwitchContext();
                            PostProcess();
                        }
                        else if(sResponse == "No" || sResponse == null)
                        {
                            PreProcess();
                            trdata = null;
                            PostProcess();
                        }
                    }
                }

                // Reached after the action sheet, or when cmp, act or ui is missing.
                return false;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log("HandbargerPage.CheckActivityIsOffline :" + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Loads a target given by an app link. IsOffline is compared with "false" ignoring case:
        /// that value loads online from sencha_url, and any other value loads offline from
        /// AI_List[cmp]. The task completes with true after a load. It completes with false when
        /// the shell or the detail pane is the wrong type, or when an exception was logged, such as
        /// a null IsOffline or a missing AI_List key.
        /// </summary>
        public Task<bool> LaunchFromApplink(string cmp, string act, string ui, string IsOffline)
        {
            try
            {
                AppManager.Timber?.Log(LogSeverity.Info, "[HamdburgerPage.LaunchFromApplink] Starts ");
                if (Application.Current.MainPage is MasterDetailPage MainMasterPage)
                {
                    if (MainMasterPage.Detail is VWWebPage Webview)
                    {
                        VWWebPage objWebPage = (MainMasterPage.Detail as VWWebPage);

                        if (IsOffline.Equals("false", StringComparison.OrdinalIgnoreCase))
                        {
                            AppManager.Timber?.Log(LogSeverity.Info,
                                "[HamdburgerPage.LaunchFromApplink] LoadSenchaPage URL:"
                                + AppManager.SelectedServer.sencha_url
                                + App.SenchaQuery_Params
                                + "#page/"
                                + cmp + "/" + act + "/" + ui);

                            objWebPage.LoadSenchaPage(
                                AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params
                                + "#page/"
                                + cmp
                                + "/"
                                + act
                                + "/"
                                + ui, null);

                            MainMasterPage.IsPresented = false;
                            return Task.FromResult(true);

                        }
                        else
                        {
                            AppManager.Timber?.Log(LogSeverity.Info, "[HamdburgerPage.LaunchFromApplink] LoadOfflineSenchaPage URL:" + AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params + "#page/" + cmp + "/" + act + "/" + ui);

                            objWebPage.LoadOfflineSenchaPage(
                                AppManager.SelectedServer.AI_List[cmp].sencha_url + App.SenchaQuery_Params
                                + "#page/"
                                + cmp
                                + "/"
                                + act
                                + "/"
                                + ui, null, String.Empty);

                            MainMasterPage.IsPresented = false;
                            return Task.FromResult(true);
                        }
                    }
                    else
                    {
                        AppManager.Timber?.Log(LogSeverity.Error, "HandbargerPage.LaunchFromApplink : Masterpage.Detail page is not a webview");
                        return Task.FromResult(false);
                    }


                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.Info, "[HandbargerPage.LaunchFromApplink] : Masterpage is null");
                    return Task.FromResult(false);
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log("HandbargerPage.LaunchFromApplink :" + ex.Message);
                return Task.FromResult(false);
            }
        }
        /// <summary>
        /// Only when FCM is initialised, shows the notification icon and sets the badge from the
        /// server count. A null, empty or "0" count hides the badge; any other text, for example
        /// "5", is shown as is. On an exception only the badge circle is hidden and the error is
        /// logged. The method is async void, so callers cannot await it.
        /// </summary>
        public async void UpdateNotificationCount()
        {
            try
            {
                if (AppManager.FCMInitialization)
                {
                    string count = await RNSHelper.GetNotificationCount();

                    slNotificationIcon.IsVisible = true;
                    if (String.IsNullOrEmpty(count) || count == "0")
                    {
                        BadgeLabel.IsVisible = false;
                        BadgeCircle.IsVisible = false;
                    }
                    else
                    {
                        BadgeCircle.IsVisible = true;
                        BadgeLabel.IsVisible = true;
                        BadgeLabel.Text = count;
                    }
                }
            }
            catch (Exception ex)
            {
                BadgeCircle.IsVisible = false;
                AppManager.Timber.Log(LogSeverity.Error, "[HamburgerPage][UpdateNotificationCount] " + ex);
            }
        }
    }
}
