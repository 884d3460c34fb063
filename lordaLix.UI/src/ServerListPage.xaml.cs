/*
 * Shows the saved servers in a list and decides which one becomes the default and is signed in to.
 * The list is loaded into a ServerList_VM through ServerList_Manager, and the default server is
 * read back from the local database into RT.AppManager.SelectedServer, which several handlers here
 * replace before launching OAuth. List rows send edit and delete requests as MessagingCenter
 * messages, and the new-server button opens the same ServerInformation page modally; when that
 * page closes, OnAppearing reloads the list. A page built with ShouldLoadDefault set also restores
 * the default server on its first appearance, or logs out when an app link arrives while an access
 * token is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lordaLix.Forms.Library;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using lordaLix.UI.BL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lordaLix.UI
{
    public partial class ServerListPage : PageBase
    {
        /// <summary>
        /// Binding context of the page; its ServerList is refilled by FetServerList and the whole
        /// object is handed to the DEL_SERVER operation.
        /// </summary>
        private ServerList_VM Object_VM;
        /// <summary>
        /// Holds the list entry last marked selected by SelectedServer; it starts as an empty view
        /// model.
        /// </summary>
        private ServerInformation_VM objSI_VM;
        private bool isEditMode;
        public TapGestureRecognizer chkboxTapGesture;

        /// <summary>
        /// Set only through the bool constructor and cleared on the first OnAppearing, so the
        /// default-server restore runs once per page.
        /// </summary>
        private bool ShouldLoadDefault;

        public ServerListPage() : base()
        {
            objSI_VM = new ServerInformation_VM();
            this.InitializeComponent(); NavigationPage.SetHasNavigationBar(this, false);
            // The busy indicator stays up until OnAppearing has loaded the list and hides it.
            ShowBusy();
            Object_VM = new ServerList_VM();

            var tapGesture = new TapGestureRecognizer();
            btnNew.GestureRecognizers.Add(tapGesture);
            tapGesture.Tapped += NewbuttonTapGesture_Tapped;

            lstServerList.ItemSelected += LstServerList_ItemSelected;

            // Rows send their own view model as the sender; the edit page is opened for that id,
            // and its Disappearing handler reruns OnAppearing so that changes show up in the list.
            // Exceptions here are swallowed.
            MessagingCenter.Subscribe<ServerInformation_VM>(this, "EditClicked", async (ServerInformation_VM sender) =>
            {
                try
                {
                    var page = new ServerInformation(sender.id) { BindingContext = new Dictionary<string, string>() };
                    page.Disappearing += (sen, ea) =>
                    {
                        OnAppearing();
                    };

                    await Navigation.PushModalAsync(page);
                }
                catch (Exception ex)
                {

                }
            });

            MessagingCenter.Subscribe<ServerInformation_VM>(this, "DeleteClicked", async (ServerInformation_VM sender) =>
            {
                try
                {
                    ShowBusy();

                    ServerInformation_VM selectedserver = sender;
                    // All is used only for its side effect: the lambda returns true, so it visits
                    // every item, and each gets del_id set to the deleted id. For example,
                    // deleting server 3 from a four-row list sets del_id = 3 on all four before
                    // DEL_SERVER runs.
                    if (Object_VM.ServerList != null)
                        Object_VM.ServerList.All(item =>
                        {
                            item.del_id = selectedserver.id;
                            return true;
                        });
                    await LocalDBHelper.ExecuteOnDBAsync(Object_VM, "DEL_SERVER");
                    // Reloads the list after the delete so the removed server drops out of the
                    // bound rows.
                    await ServerList_Manager.FetServerList(Object_VM);

                    // The preference key is the one FCMFirebaseMessagingService writes: Firebase token,
                    // app id and deleted server id, each followed by "~", e.g. "tok~7~3~".
                    var serverKey = RT.AppManager.FireBaseToken + "~" + RT.AppManager.RNS_APP_ID + "~" + selectedserver?.id + "~";

                    // The preference is removed only when a value is stored under that key.
                    if (RT.AppManager.PrefManager.Get(serverKey) != null)
                        RT.AppManager.PrefManager.Remove(serverKey);
                    // SelectedServer returns void, so the lines after it run without waiting for
                    // its database read.
                    SelectedServer();
                    BindingContext = Object_VM;
                    HideBusy();
                }
                catch (Exception ex)
                {
                    HideBusy();

                    AppManager.Timber.Log(LogSeverity.Error, "[Exception][ServerListPage][btnDelete_Tap] Exception ", ex);
                }
            });

            BindingContext = Object_VM;
        }



        /// <summary>
        /// Chains to the parameterless constructor first, so all wiring and subscriptions exist
        /// before the flag is set.
        /// </summary>
        public ServerListPage(bool ShouldLoadDefault) : this()
        {
            this.ShouldLoadDefault = ShouldLoadDefault;
        }

        public async Task SelectDefaultServer()
        {
            try
            {
                // A fresh view model is passed to FET_DEF_SERVER and its fields are read
                // afterwards, so nothing from the previous selection carries over.
                RT.AppManager.SelectedServer = new ServerInformation_VM();

                await LocalDBHelper.ExecuteOnDBAsync(RT.AppManager.SelectedServer, "FET_DEF_SERVER");

                if (!Network.HasConnectivity())
                {
                    RT.AppManager.SelectedServer.MovetoAIList();
                }

                // An is_debug of 0 turns the debug option off; any other value turns it on.
                if (RT.AppManager.SelectedServer.is_debug == 0)
                {
                    RT.AppManager.GetAppManager().SetDebugOption(false);

                }
                else
                    RT.AppManager.GetAppManager().SetDebugOption(true);

                // With an empty base_url nothing is launched and the list stays on screen. In the
                // app-link case with no stored token, nothing happens either.
                if (!string.IsNullOrEmpty(RT.AppManager.SelectedServer.base_url))
                {
                    /*When coming from an app link and a user is logged in*/
                    if (!string.IsNullOrEmpty(AppManager.Shortcut) && AppManager.Shortcut.Equals("AppLink", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                        {
                            await this.Logout();
                            return;
                        }
                    }
                    else
                    {
                        // The selection handler is detached while OAuth launches, so selection
                        // changes during the launch do not start a second launch.
                        lstServerList.ItemSelected -= LstServerList_ItemSelected;
                        await ((App)Application.Current).LaunchOAuthActivity(RT.AppManager.SelectedServer);
                        lstServerList.ItemSelected += LstServerList_ItemSelected;
                    }
                }
            }
            catch (Exception ex)
            {
                // Re-attaches the handler, because the exception may have come from the launch
                // while it was detached.
                lstServerList.ItemSelected += LstServerList_ItemSelected;

                AppManager.Timber.Log(LogSeverity.Error, "[ServerlistPage.SelectDefaultServer] Exception", ex);
            }

        }

        /// <summary>
        /// Log Out
        /// </summary>
        private async Task Logout()
        {
            // The server-side logout is attempted only when a token is stored, the stored expiry
            // ticks lie after now and the device is online. Local cleanup then runs whether or not
            // that call succeeded. Without a token, only the main page is replaced.
            try
            {
                //Task wait------------- issue fix wait pop up 
                PreProcess();

                if (!string.IsNullOrEmpty(AppManager.KeyStoreManager.Get_AccountInfo("AccessToken")))
                {
                    AppManager.Timber.Log(LogSeverity.Info, "[ServerListPage.Logout ] AccessToken Available In Pref.");
                    //Move server call only when token is valid
                    if (double.Parse(AppManager.PrefManager.Get("ExpiryTimeTicks").ToString()) > DateTime.Now.Ticks && Network.HasConnectivity()
                        )
                    {
                        try
                        {
                            //Move server call only when token is valid
                            var appManager = AppManager.GetAppManager();
                            // The service URL is set and added to the whitelist before
                            // ServiceExecutor.LogOut, which runs with the stored token copied into
                            // the user context.
                            appManager.SetServiceURL(RT.AppManager.SelectedServer.service_url);

                            Context userContext = appManager.GetUserContext();
                            userContext.Accesstoken = AppManager.KeyStoreManager.Get_AccountInfo("AccessToken");
                            userContext.TokenType = AppManager.KeyStoreManager.Get_AccountInfo("TokenType");

                            RT.Library.Utils.WhitelistHelper.AddUrlToWhitelist(AppManager.SelectedServer.service_url);
                            await ServiceExecutor.LogOut();
                        }
                        catch (Exception ex)
                        {
                            // A failed server logout is only logged; local state is still cleared
                            // below.
                            AppManager.Timber.Log(LogSeverity.Error, "[ServerListPage.LogOut] ServerCall Exception ", ex);

                        }
                    }
                    
                    AppManager.PrefManager.Remove("State");
                    AppManager.PrefManager.Remove("ExpiryTimeTicks");
                    DependencyService.Get<IKeyStoreManager>().DeleteAccountStore();

                    // Query parameters are reset to a bare "?" and the shortcut is cleared, so a
                    // later app link starts from nothing.
                    App.SenchaQuery_Params = "?" ;
                    AppManager.Shortcut = String.Empty;
                    DependencyService.Get<IShortcutHelper>().RemoveAllAppShortCuts();

                    // Database connections are dropped before the main page is replaced with a
                    // fresh server list.
                    AppDBConnectionFactory.RemoveAllConnections();

                    ((App)Application.Current).MainPage = new NavigationPage(new ServerListPage() { });

                    // The login record is keyed by the current server id so that DEL_ONLINE_BPC
                    // acts on that server's rows.
                    AppManager.LastLoginDetails = new RT.Library.Models.LoginHistory { server_id = AppManager.SelectedServer.id };

                    await LocalDBHelper.ExecuteOnDBAsync(AppManager.LastLoginDetails, "DEL_ONLINE_BPC");
                    await App.LogoutAsync();
                }
                else
                {
                    ((App)Application.Current).MainPage = new NavigationPage(new ServerListPage() { });
                }

                //Task waitha inda complete aguthu-------------- issue fix wait pop up 
                this.PostProcess();
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[ServerListPage.LogOut] Exception ", ex);

                //Task waitha inda complete aguthu-------------- issue fix wait pop up 
                this.PostProcess();
            }
        }

        protected override async void OnAppearing()
        {
            ShowBusy();
            base.OnAppearing();
            try
            {
                // Marks the main screen as the current activity, then refreshes the list and the
                // default marker.
                AppManager.Current_Activity = "Main";

                if (Object_VM != null)
                {
                    await ServerList_Manager.FetServerList(Object_VM);
                    SelectedServer();

                }
                // Setting null raises ItemSelected, which the handler ignores at its null check.
                lstServerList.SelectedItem = null;

                if (ShouldLoadDefault)
                {
                    // The flag is cleared before awaiting, so an OnAppearing rerun from a closing
                    // modal does not restore the default again.
                    ShouldLoadDefault = false;
                    await this.SelectDefaultServer();
                }

                HideBusy();
            }
            catch (Exception ex)
            {
                HideBusy();
                AppManager.Timber?.Log(LogSeverity.Error, "[ServerlistPage.Onappearing] Exception", ex);
            }

        }

        private async void SelectedServer()
        {
            try
            {
                RT.AppManager.SelectedServer = new ServerInformation_VM();
                await LocalDBHelper.ExecuteOnDBAsync(RT.AppManager.SelectedServer, "FET_DEF_SERVER");
                // With an empty list or a default id of -1, no row is marked.
                if (Object_VM.ServerList.Count() != 0 && RT.AppManager.SelectedServer.id != -1)
                {
                    // Takes the first list entry with the default id; no match marks nothing.
                    var match = Object_VM.ServerList.FirstOrDefault(x => x.id == RT.AppManager.SelectedServer.id);
                    if (match != null)
                    {
                        objSI_VM = match;
                        // The flag is set on the list item object itself, so the bound row
                        // reflects it.
                        objSI_VM.selected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async void LstServerList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // An early return here still runs the finally block.
                if (lstServerList.SelectedItem == null)
                    return;
                ShowBusy();

                if (Network.HasConnectivity())
                {
                    if (e.SelectedItem != null)
                    {
                        // Online, the tapped object itself becomes SelectedServer after being
                        // stored as default through UPD_DEF_SERVER.
                        var selectedServer = (ServerInformation_VM)e.SelectedItem;

                        await LocalDBHelper.ExecuteOnDBAsync(selectedServer, "UPD_DEF_SERVER");

                        if (selectedServer.is_debug == 0)
                        {
                            RT.AppManager.GetAppManager().SetDebugOption(false);

                        }
                        else
                            RT.AppManager.GetAppManager().SetDebugOption(true);

                        RT.AppManager.SelectedServer = selectedServer;
                        await ((App)Application.Current).LaunchOAuthActivity(selectedServer);
                    }


                }
                else
                {
                    if (lstServerList.SelectedItem == null)
                        return;
                    // The tapped server becomes the default, and is read back with its offline
                    // apps, as SelectDefaultServer does.
                    await LocalDBHelper.ExecuteOnDBAsync((ServerInformation_VM)e.SelectedItem, "UPD_DEF_SERVER");
                    RT.AppManager.SelectedServer = new ServerInformation_VM();
                    await LocalDBHelper.ExecuteOnDBAsync(RT.AppManager.SelectedServer, "FET_DEF_SERVER");
                    RT.AppManager.SelectedServer.MovetoAIList();
                    await ((App)Application.Current).LaunchOAuthActivity(RT.AppManager.SelectedServer);
                }
                HideBusy();
                return;
            }
            catch (Exception ex)
            {
                HideBusy();
                AppManager.Timber?.LogWithSnackBar(LogSeverity.Error, "[ServerlistPage.LstServerList_ItemSelected] Exception", ex);
                return;
            }
            finally
            {

                // Runs on every path, so tapping the same server again counts as a new selection;
                // the resulting null selection event stops at the check above.
                lstServerList.SelectedItem = null;

            }

        }

        private void NewbuttonTapGesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                // An id of -1 opens an empty form for a new server; closing it reloads the list
                // through OnAppearing.
                var page = new ServerInformation(-1) { BindingContext = new Dictionary<string, string>() };
                page.Disappearing += (sen, ea) =>
                {
                    OnAppearing();
                };

                Navigation.PushModalAsync(page);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[ServerListPage.NewbuttonTapGesture_Tapped] ", ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Pops the top modal page, then lets the base class handle the back press.
            Navigation.PopModalAsync();
            return base.OnBackButtonPressed();
        }
    }
}
