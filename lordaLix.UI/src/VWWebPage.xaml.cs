/*
 * Hosts two web views in one grid: browser runs the Sencha app, from a server address or from
 * local files, and ReportBrowser shows reports and local files. Messages posted by the app are
 * parsed into plugin requests for NativeExecution, whose results come back through CommandExecuted
 * as script run in browser. The load methods either assign a new address, going through
 * about:blank first, or pass a selected item to the page already loaded as a HAMITEMCLICK script.
 * ResetBrowsers and LaunchReportStack switch which grid row and browser flag is active, and the
 * back button either offers logout or is forwarded to the page.
 */
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace lordaLix.UI
{
    public partial class VWWebPage : lordaLix.Forms.Library.PageBase
    {
        /// <summary>
        /// Handles requests parsed from browser messages and hands each result back through
        /// CommandExecuted, the callback given to it in the constructor.
        /// </summary>
        private NativeExecution nativeExecution;
        /// <summary>
        /// The same view model stays the BindingContext for the page's lifetime; the layout methods
        /// change its two visibility flags and assign it again.
        /// </summary>
        VWWebPage_VM ObjVWWebPage_VM;
        /// <summary>
        /// Wires the message handler, the cancel tap and the NativeExecution callback; a failure in
        /// any of these steps is logged and leaves the page partly set up.
        /// </summary>
        public VWWebPage()
        {
            try
            {
                InitializeComponent();
                ObjVWWebPage_VM = new VWWebPage_VM();
                BindingContext = ObjVWWebPage_VM;
                NavigationPage.SetHasNavigationBar(this, false);
                browser.MessageReceived += onBrowser_MessageReceived;
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += Cancel_Tapped;
                btnCancel.GestureRecognizers.Add(tapGestureRecognizer);
                nativeExecution = new NativeExecution(CommandExecuted);
                // The busy indicator stays up until a page load clears it (VWWebViewClient.OnPageFinished).
                ShowBusy("");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, ex);
            }
        }

 
        /// <summary>
        /// The page's view model (its BindingContext, VWWebPage_VM); the Android head reads it on a
        /// back press.
        /// </summary>
        public object GetPageModel()
        {
            return ObjVWWebPage_VM;
        }

        /// <summary>
        /// Clears the report error flag before going back to the main browser layout; the Task from
        /// ResetBrowsers is not awaited, and it is already complete when returned.
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            try
            {
                AppManager.GetAppManager().IsReportPageError = false;
                ResetBrowsers();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, ex);
            }
        }

        /// <summary>
        /// Loads the selected server's Sencha address with App.SenchaQuery_Params appended as plain
        /// text, then clears the busy indicator straight away, without waiting for the page to
        /// finish loading.
        /// </summary>
        public void LoadSenchaPage()
        {
            try
            {
                // Assigning about:blank first makes the next assignment a change of value even
                // when the target equals the current address.
                browser.Source = "about:blank";
                browser.Source = AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params;
                HideBusy();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.LoadSenchaPage] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sends the selection to the loaded page instead of navigating only when an address is
        /// loaded, it and sencha_url both begin with https, and SelectedValue is set. For example,
        /// with an https address loaded, an https sencha_url and an item whose Typename is T, the
        /// page gets a HAMITEMCLICK result carrying T and keeps its address; if either address
        /// lacks the https prefix, sencha_url replaces the page.
        /// </summary>
        public void LoadSenchaPage(string sencha_url, BPCDetails SelectedValue = null)
        {
            try
            {
                AppManager.Timber.Log(" [LoadSenchaPage ] 1");
                AppManager.Timber.Log(" [LoadSenchaPage ] browser.Source : " + browser.Source);
                AppManager.Timber.Log(" [LoadSenchaPage ] 2");
                AppManager.Timber.Log(" [LoadSenchaPage ] sencha_url : " + sencha_url);
                AppManager.Timber.Log(" [LoadSenchaPage ] 3");

                AppManager.Timber.Log(" [LoadSenchaPage ] 4");
                // An empty Source means nothing has loaded yet, so the address is loaded even when
                // an item is selected.
                if (!string.IsNullOrEmpty(browser.Source))
                {
                    AppManager.Timber.Log(" [LoadSenchaPage ] 5");
                    if (browser.Source.StartsWith("https", StringComparison.OrdinalIgnoreCase) && sencha_url.StartsWith("https", StringComparison.OrdinalIgnoreCase) && SelectedValue != null)

                    {
                        AppManager.Timber.Log(" [LoadSenchaPage ] 6");
                        AppManager.Timber.Log(" [LoadSenchaPage ] In IF ");

                        // The result's text is run as script in browser, with Typename as the
                        // result's payload.
                        PluginResult _ret = new PluginResult("HAMITEMCLICK", PluginResult.Status.OK, SelectedValue.Typename);
                        ExecuteScript(_ret.ToString());
                    }
                    else
                    {
                        AppManager.Timber.Log(" [LoadSenchaPage ] 7");
                        AppManager.Timber.Log(" [LoadSenchaPage ] In ELSE ");

                        browser.Source = "about:blank";
                        browser.Source = sencha_url;
                    }

                }
                else
                {
                    AppManager.Timber.Log(" [LoadSenchaPage ] 8");
                    if (SelectedValue != null && !string.IsNullOrEmpty(browser.Source))
                    {
                        AppManager.Timber.Log(" [LoadSenchaPage ] 9");
                        AppManager.Timber.Log(" [LoadSenchaPage ] In IF ");

                        PluginResult _ret = new PluginResult("HAMITEMCLICK", PluginResult.Status.OK, SelectedValue.Typename);
                        ExecuteScript(_ret.ToString());
                    }
                    else
                    {
                        AppManager.Timber.Log(" [LoadSenchaPage ] 10");

                        AppManager.Timber.Log(" [LoadSenchaPage ] browser source is NULL , First time launch ");
                        browser.Source = "about:blank";
                        browser.Source = sencha_url;
                    }

                }
                AppManager.Timber.Log(" [LoadSenchaPage ] 11");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.LoadSenchaPage(string sencha_url, BPCDetails SelectedValue = null)] Exception ", ex);
                throw ex;
            }
        }

        public void LoadOfflineSenchaPage(string sencha_url, BPCDetails SelectedValue = null, string RootCmp = "")
        {
            try
            {
                IStoragePath Istorage = DependencyService.Get<IStoragePath>();

                if (!string.IsNullOrEmpty(browser.Source))
                {
                    if (browser.Source.StartsWith("file", StringComparison.OrdinalIgnoreCase) && sencha_url.StartsWith("file", StringComparison.OrdinalIgnoreCase) && SelectedValue != null)
                    {
                             // Without RootCmp there is nothing to compare, so even a matching
                             // file page is loaded again.
                             if (string.IsNullOrEmpty(RootCmp))
                            {
                                browser.Source = "about:blank";
                                browser.Source = "file://" + sencha_url;
                            }
                            else
                            {
                                // Only the part before any "#" is compared. RootCmp is matched
                                // against lower-cased text, so it must be lower case to match.
                                if (browser.Source.Split('#')[0].ToLower().Contains(RootCmp))
                                {
                                    // For example, with a loaded address ending in index.html#home
                                    // and RootCmp index.html, the part before # contains
                                    // index.html, so the HAMITEMCLICK result is sent and no
                                    // navigation happens.
                                    PluginResult _ret = new PluginResult("HAMITEMCLICK", PluginResult.Status.OK, SelectedValue.Typename);
                                    ExecuteScript(_ret.ToString());
                                }
                                else
                                {
                                    browser.Source = "about:blank";
                                    browser.Source = "file://" + sencha_url;
                                }


                            }
                    }
                    else
                    {
                        browser.Source = "about:blank";
                        browser.Source = "file://" + sencha_url;
                    }
                }
                else
                {
                    if (SelectedValue != null)
                    {
                            if (string.IsNullOrEmpty(RootCmp))
                            {
                                browser.Source = "about:blank";
                                browser.Source = "file://" + sencha_url;
                            }
                            else
                            {
                                // This branch runs only when Source is null or empty, so nothing
                                // has loaded and the address is loaded afresh.
                                if (!string.IsNullOrEmpty(browser.Source) && browser.Source.Substring(0, browser.Source.IndexOf("#")).ToLower().Contains(RootCmp))
                                {
                                    PluginResult _ret = new PluginResult("HAMITEMCLICK", PluginResult.Status.OK, SelectedValue.Typename);
                                    ExecuteScript(_ret.ToString());
                                }
                                else
                                {
                                    browser.Source = "about:blank";
                                    browser.Source = "file://" + sencha_url;
                                }


                            }
                    }
                    else
                    {
                        browser.Source = "about:blank";
                        browser.Source = "file://" + sencha_url;
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.LoadOfflineSenchaPage(string sencha_url, BPCDetails SelectedValue = null)] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the selected server's Sencha address from local files with the query parameters
        /// appended; unlike LoadSenchaPage() it leaves the busy indicator as it is.
        /// </summary>
        public void LoadOfflineSenchaPage()
        {
            try
            {
                IStoragePath Istorage = DependencyService.Get<IStoragePath>();
                browser.Source = "about:blank";

                browser.Source = "file://" + AppManager.SelectedServer.sencha_url + App.SenchaQuery_Params;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.LoadOfflineSenchaPage] Exception ", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Null or empty script is skipped, so callers can pass a result text without checking it
        /// first.
        /// </summary>
        public void ExecuteScript(string js)
        {
            if (!string.IsNullOrEmpty(js))
            {
                browser.ExecuteJS(js);
            }
        }


        /// <summary>
        /// The cookies from ReportExecutor.getResponseCookies are set before Source, so they are in
        /// place when the report request starts. No grid or visibility change happens here;
        /// LaunchReportStack does that. The method has no await, so its Task is complete on return.
        /// </summary>
        public async Task LoadReportUrl(string url)
        {
            try
            {
                ReportBrowser.setCookies(ReportExecutor.getResponseCookies());
                AppManager.GetAppManager().IsReportPageActive = true;
                ReportBrowser.Source = url;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.LoadReportUrl] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// All work is queued to the main thread, so the returned Task completes before the file is
        /// shown, and exceptions raised inside the queued action do not reach this catch block. The
        /// layout steps match LaunchReportStack, plus showing ReportBrowser and ImageName and
        /// hiding ReportName.
        /// </summary>
        public async Task LoadFileUrl(string filepath)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                      AppManager.Timber.Log(LogSeverity.Error, "[VWWebPage.LoadFileUrl starts]" + filepath);
                    VWWeb_Grid.RowDefinitions[0].Height = 0;
                    VWWeb_Grid.RowDefinitions[1].Height = new GridLength(100, GridUnitType.Star);
                    ObjVWWebPage_VM.Vis_RptBrowser_VM = true;
                    ObjVWWebPage_VM.Vis_Browser_VM = false;
                    BindingContext = ObjVWWebPage_VM;

                    ReportBrowser.IsVisible = true;
                    ReportName.IsVisible = false;
                    ImageName.IsVisible = true;
                    AppManager.GetAppManager().IsReportPageActive = true;
                    ReportBrowser.Source = "about:blank";
                    ReportBrowser.Source = "file://" + filepath;
                });
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.LoadFileUrl] Exception ", ex);
                throw ex;
            }

        }
        /// <summary>
        /// NativeExecution's callback: Result goes straight to browser as script, without the empty
        /// check that ExecuteScript makes.
        /// </summary>
        public void CommandExecuted(object sender, string Result)
        {
                browser.ExecuteJS(Result);
        }

        protected override bool OnBackButtonPressed()
        {
            // The action sheet is awaited on the UI thread without blocking it, and the press is
            // consumed while the action sheet is shown.
            if (AppManager.GetAppManager().GetBackButtonConfig() == BackButtonConfig.LOGOUT_APPLICATION)
            {
                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                    // The two null arguments leave out the cancel and destroy buttons; only a Yes
                    // answer, in any letter case, starts logout.
                    if ("Yes".Equals(await DisplayActionSheet("Do You Want To Logout", (string)null, (string)null, new string[2]
                        {
                            "Yes",
                            "No"
                        }), StringComparison.OrdinalIgnoreCase))
                    {
                        ShowBusy("");
                        // LogoutAsync is not awaited, so HideBusy runs as soon as logout has
                        // started, not when it ends.
                        App.LogoutAsync();
                        HideBusy();
                    }
                    });
                    return true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            }
            else
            {
                // In any other back-button mode the press goes to the web page as a BACKPRESSED
                // plugin result. The default back handling then runs.
                PluginResult _ret = new PluginResult("BACKPRESSED", PluginResult.Status.OK);
                ExecuteScript(_ret.ToString());
            }
            return base.OnBackButtonPressed();

        }
        /// <summary>
        /// Each message posted by browser is parsed and handed to NativeExecution; results return
        /// later through CommandExecuted. A parse or processing failure is logged before it is
        /// rethrown.
        /// </summary>
        protected async void onBrowser_MessageReceived(object sender, string data)
        {
            try {
                PluginRequest _request = PluginRequest.Parse(data);
                nativeExecution.ProcessPluginRequest(_request);
             }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.onBrowser_MessageReceived] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Only browser is disposed here; ReportBrowser is left as it is.
        /// </summary>
        public void Dispose()
        {
            try
            {
                browser.Dispose();
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.Dispose] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The push is not awaited, and CloseAttachmentPopup is handed to the popup as its dismiss
        /// callback.
        /// </summary>
        public void ShowAttachmentPopup(Stream imageStream)
        {
            try
            {
                Navigation.PushModalAsync(new ImageAttachmentPopup(imageStream
                    , new ImageAttachmentPopup.DismissPopup(CloseAttachmentPopup)));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs when the popup raises its dismiss callback; it closes popupLayout.
        /// </summary>
        private void CloseAttachmentPopup(object sender, EventArgs ea)
        {
            popupLayout.DismissPopup();
        }

        /// <summary>
        /// Gives grid row 0 the whole height and collapses row 1, paired with Vis_Browser_VM on and
        /// Vis_RptBrowser_VM off; LaunchReportStack sets the reverse. The returned Task is already
        /// complete and holds true even when a step threw.
        /// </summary>
        public Task<bool> ResetBrowsers()
        {
            try            {

                VWWeb_Grid.RowDefinitions[1].Height = 0;
                VWWeb_Grid.RowDefinitions[0].Height = new GridLength(100, GridUnitType.Star);
                ObjVWWebPage_VM.Vis_RptBrowser_VM = false;
                ObjVWWebPage_VM.Vis_Browser_VM = true;
                BindingContext = ObjVWWebPage_VM;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.ResetBrowsers] Exception ", ex);
            }
            return Task.FromResult(true);
        }
        /// <summary>
        /// Mirror of ResetBrowsers: row 0 gets height 0 and row 1 the star share, with the report
        /// flag on and the main flag off; it too returns a completed true Task whatever happens.
        /// </summary>
        public Task<bool> LaunchReportStack()
        {
            try
            {
                VWWeb_Grid.RowDefinitions[0].Height = 0;
                VWWeb_Grid.RowDefinitions[1].Height = new GridLength(100, GridUnitType.Star);
                ObjVWWebPage_VM.Vis_RptBrowser_VM = true;
                ObjVWWebPage_VM.Vis_Browser_VM = false;
                BindingContext = ObjVWWebPage_VM;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Debug, "[VWWebPage.LaunchReportStack] Exception ", ex);
            }

            return Task.FromResult(true);

        }

        /// <summary>
        /// AppManager.IsPDFJSEnabled is set before the page is pushed on the application's main
        /// page navigation, not this page's; the method is async void, so callers cannot await the
        /// push.
        /// </summary>
        public async void NavigateToPdf(string filePath)
        {
            AppManager.IsPDFJSEnabled = true;
            await App.Current.MainPage.Navigation.PushModalAsync(new PdfJsPage(filePath));
        }
    }
}
