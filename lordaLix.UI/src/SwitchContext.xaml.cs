using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lordaLix.RT;
using Xamarin.Forms;

namespace lordaLix.UI
{
    /// <summary>
    /// Popup view listing the user's roles (bound to SwitchContext_VM.RoleList). Picking a role
    /// makes it the user context's role, loads that role's menu from the server and hands it to
    /// DismissPopup with CloseType true; Cancel or a failure hands back CloseType false.
    /// </summary>
    public partial class SwitchContext : ContentView
    {
        /// <summary>
        /// Matches HamburgerPage.CloseSwitchContextPopup.
        /// </summary>
        public delegate Task DismissPopup(object sender, EventArgs e, bool CloseType, List<BPCDetails> ObjDetails, string ErrMsg);

        private DismissPopup onClose;

        public SwitchContext(DismissPopup onClose)
        {
            InitializeComponent();
            this.onClose = onClose;
            lstRoles.ItemSelected += LstRoles_ItemSelected;
            btnCancel.Clicked += BtnCancel_Clicked;
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                await onClose(this, e, false, null, string.Empty);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[SwitchContext.BtnCancel_Clicked] Exception ", ex);
            }
        }

        private async void LstRoles_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Role selectedRole = e.SelectedItem as Role;
            if (selectedRole == null)
                return;
            try
            {
                AppManager.GetAppManager().GetUserContext().Role = selectedRole.Name;
                // FrmSwtchCtxt true always asks the server, so the menu matches the new role.
                List<BPCDetails> ObjDetails = await SecurityHelper.GetBPCDetails("lordaLix", 0, true);
                await onClose(this, e, true, ObjDetails, string.Empty);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[SwitchContext.LstRoles_ItemSelected] Exception ", ex);
                await onClose(this, e, false, null, ex.Message);
            }
        }
    }
}
