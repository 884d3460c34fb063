using System.Linq;
using System.Threading.Tasks;
using lordaLix.RT;
using lordaLix.RT.Library;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Mobile.Droid.Library.DSAppUpdate))]
namespace Mobile.Droid.Library
{
    /// <summary>
    /// Offers a store update through an alert dialog on the current activity. The dialog is shown
    /// when the latest version in the VersionTracking history differs from the current version.
    /// </summary>
    public class DSAppUpdate : IAppUpdate
    {
        public DSAppUpdate()
        {

        }

        public async Task AppUpdate()
        {
            try
            {
                if (VersionTracking.VersionHistory != null)
                {
                    var dialog = new Android.App.AlertDialog.Builder(CrossCurrentActivity.Current.Activity).Create();
                    dialog.SetTitle("Unify App Update");
                    string Curr_Version = VersionTracking.CurrentVersion;
                    // This is the last entry of the version history.
                    string Latest_Version = VersionTracking.VersionHistory.LastOrDefault();
                    dialog.SetMessage("Unify New Update [ " + Latest_Version + " ] Available in Play Store. Do You Want to Update ?");

                    dialog.SetButton("OK", (c, ev) =>
                    {
                        // The store page is opened only when the two strings differ. The LATER
                        // button just dismisses the dialog.
                        if (Latest_Version != Curr_Version)
                        {
                            Device.OpenUri(new System.Uri("https://play.google.com/store/apps/details?id=com.norvano.droid.unify"));
                        }
                    });
                    dialog.SetButton2("LATER", (c, ev) =>
                    {

                    });
                    if (Latest_Version != Curr_Version)
                    {
                        dialog.Show();
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSAppUpdate.AppUpdate] Exception ", ex);
                throw ex;
            }
        }
    }
}
