/*
 * Opens the phone dialer with a number filled in; the user still places the call.
 */
using Android.App;
using Android.Content;
using lordaLix.RT.Native.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSPhoneCall))]
namespace lordaLix.Droid.Library
{
    public class DSPhoneCall:Java.Lang.Object,IPhoneCall
    {


        public void MakeCall(string number)
        { 
            try
            {
                var uri = Android.Net.Uri.Parse("tel:" + number);
                var intent = new Intent(Intent.ActionDial, uri);
                // NewTask is required because the activity is started from the application
                // context; any failure is silently ignored.
                intent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(intent);
            }
            catch(System.Exception)
            {
            }
        }

    }
}
