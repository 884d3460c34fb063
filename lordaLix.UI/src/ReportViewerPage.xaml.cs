/*
 * Modal page that shows a report in a custom browser control and can share a downloaded PDF. The
 * URL constructor gives the browser the cookies from ReportExecutor's last response along with the
 * URL, so the report request carries that session. It also sets AppManager's IsReportPageActive
 * flag, which DoneClicked clears before popping the modal.
 */
using System;
using System.Net;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using Xamarin.Forms;

namespace lordaLix.UI
{
    public partial class ReportViewerPage : PageBase
    {
            private string localFileURL;
            public EventHandler<int> DownloadHandler;
            public ReportViewerPage()
            {

        }
        public ReportViewerPage(string url)
        {
            InitializeComponent();

            Browser.IsVisible = false;

            try
            {
                // A null or empty URL leaves the browser unloaded and the active flag unset.
                if (!string.IsNullOrEmpty(url))
                    {

                        CookieCollection AllCookies = ReportExecutor.getResponseCookies();

                        Browser.isReportView = true;
                        Browser.setCookies(AllCookies);
                        Browser.setReportUrl(url);
                        Browser.Source = url;


                    AppManager.GetAppManager().IsReportPageActive = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
	
        }
        
        public async void DoneClicked(object sender, EventArgs ea)
        {
                try
                {
            AppManager.GetAppManager().IsReportPageActive = false;
                    await Navigation.PopModalAsync();

                }
                catch (Exception ex)
                {
                    throw ex;
                }
           
        }

        async public void ShareClicked(object sender, EventArgs ea)
            {
                try
                {
                // Sharing uses AppManager.ReportFilePath, not this page's URL, and the file is
                // offered as application/pdf. If no path has been recorded, the tap does nothing.
                if (!string.IsNullOrEmpty(AppManager.ReportFilePath))
                {
                    DependencyService.Get<IReportAccessHelper>().Share_View("Print/Open With", AppManager.ReportFilePath, "application/pdf");
                }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

          
        }
    }
}
