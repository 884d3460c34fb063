using lordaLix.RT;

namespace lordaLix.UI
{
    /// <summary>
    /// BindingContext of VWWebPage: which of its two panes shows, the main browser (row 0) or the
    /// report and file viewer (row 1). The main browser shows until the page switches panes.
    /// </summary>
    public class VWWebPage_VM : VMBase
    {
        private bool _Vis_Browser_VM = true;
        private bool _Vis_RptBrowser_VM = false;

        public bool Vis_Browser_VM
        {
            get { return _Vis_Browser_VM; }
            set { _Vis_Browser_VM = value; OnPropertyChanged("Vis_Browser_VM"); }
        }

        public bool Vis_RptBrowser_VM
        {
            get { return _Vis_RptBrowser_VM; }
            set { _Vis_RptBrowser_VM = value; OnPropertyChanged("Vis_RptBrowser_VM"); }
        }

        /// <summary>
        /// Background sync of the selected server's component: posts the queued requests with their
        /// uploads (the only kind of sync the page runs); the operation is logged.
        /// </summary>
        public async void SyncBackGroundData(string operation)
        {
            try
            {
                AppManager.Timber?.Log(LogSeverity.Info, "[VWWebPage_VM.SyncBackGroundData] " + operation);
                await lordaLix.RT.Library.AutoSync.AutoSyncHelper.StartSync(AppManager.SelectedServer?.component);
            }
            catch (System.Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[VWWebPage_VM.SyncBackGroundData] Exception ", ex);
            }
        }
    }
}
