/*
 * Cell for one server in a list, giving each row Edit and Delete context actions. Each action's
 * CommandParameter is bound to the cell's own binding context. The handlers read the item back
 * from the MenuItem and broadcast it as a ServerInformation_VM through MessagingCenter, under
 * "EditClicked" or "DeleteClicked", for a subscriber to handle.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lordaLix.Forms.Library;
using lordaLix.RT.Library.Models;
using lordaLix.RT;

namespace lordaLix.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerListPageViewCell : ViewCell
    {
        public ServerListPageViewCell()
        {
            InitializeComponent();
        }
        ServerList_VM selectedserver = new ServerList_VM();
        ServerInformation_VM obj = new ServerInformation_VM();

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                // Runs on every binding context change; ContextActions is cleared first so a
                // recycled cell keeps a single Edit and Delete pair.
                var edit = new MenuItem()
                {
                    Text = "Edit"
                };

                // Binding "." passes the whole bound item rather than one of its properties.
                edit.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                edit.Clicked += OnEdit;

                var delete = new MenuItem()
                {
                    Text = "Delete",
                    IsDestructive = true
                };
                delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                delete.Clicked += OnDelete;

                this.ContextActions.Clear();
                this.ContextActions.Add(edit);
                this.ContextActions.Add(delete);
            }
            catch (Exception ex)
            {
                // A failure while building the menu is logged and not rethrown.
                AppManager.Timber.Log(LogSeverity.Error, ex);
            }
        }

        public void OnEdit(object sender, EventArgs e)
        {
            var item = sender as MenuItem;

            // If the bound item is not a ServerInformation_VM, the message is sent with a null
            // payload.
            var serverInformation = item.CommandParameter as ServerInformation_VM;
            MessagingCenter.Send<ServerInformation_VM>(serverInformation, "EditClicked");

        }
        public void OnDelete(object sender, EventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                // The platform's IClearcache service runs before the delete message is sent. An
                // exception from either step is logged with this method's tag and only its message
                // text.
                DependencyService.Get<IClearcache>().clearcache();
                var serverInformation = item.CommandParameter as ServerInformation_VM;
                MessagingCenter.Send<ServerInformation_VM>(serverInformation, "DeleteClicked");
            }
            catch(Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[ServerListPageViewCell][OnDelete]" + ex.Message);
            }

        }
    }
}
