/*
 * Hands NFC intents that reach this activity to the NfcForms handler taken from the Xamarin.Forms
 * dependency service, and on pause and destroy releases the adapter if one is set.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Widget;

namespace lordaLix.Droid
{
    

    [Activity(Label = "NFCActivity")]  
    public class NFCActivity : Activity
    {
        /// <summary>
        /// Public and not set in this class, so the null-conditional calls below do nothing until
        /// other code assigns it.
        /// </summary>
        public NfcAdapter NFCdevice;
        public lordaLix.Droid.Library.Utils.NfcForms forms;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The "as" cast leaves forms null when the registered INfcForms is another type, and
            // OnNewIntent then skips the call.
            forms = Xamarin.Forms.DependencyService.Get<lordaLix.Forms.Library.Utils.INfcForms>() as lordaLix.Droid.Library.Utils.NfcForms;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // NFCdevice may not have been assigned before the activity pauses.
            this.NFCdevice?.DisableForegroundDispatch(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.NFCdevice?.Dispose();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Tag intents go to the shared NfcForms handler, set in OnCreate.
            forms?.OnNewIntent(this, intent);
        }        
    }
}
