/*
 * Wraps the device NFC adapter so the current activity receives tag intents while it is in the
 * foreground. StartNFC resolves the adapter and the NfcForms handler on demand, then enables
 * foreground dispatch and sets AppManager.NFCFlag. StopNFC disables dispatch and clears the flag.
 * The activity is expected to pass each new intent to ProcessIntent, which forwards it to
 * NfcForms.OnNewIntent. Every public method logs its failures instead of throwing them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Util;
using lordaLix.Droid.Library.Utils;
using lordaLix.Forms.Library.Utils;
using lordaLix.RT;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSNFCHelper))]
namespace lordaLix.Droid.Library
{
    public class DSNFCHelper : INFCHelper
    {
        /// <summary>
        /// Stays null until Init runs, and remains null on a device without an NFC adapter.
        /// </summary>
        public NfcAdapter NFCdevice;
        public NfcForms forms;

        public DSNFCHelper()
        {
        }

        private void Init()
        {
            try
            {
                NfcManager manager = (NfcManager)Android.App.Application.Context.GetSystemService(Context.NfcService);
                NFCdevice = manager.DefaultAdapter;
                // The as cast gives null if the registered INfcForms is not an NfcForms;
                // ProcessIntent then ignores every intent.
                forms = DependencyService.Get<INfcForms>() as NfcForms;
            }
            catch (Exception ex)
            {
                string exception = string.Format(
                    "Exception Occured NFC Init \n" +
                    " Message :: {0} \n InnerException :: {1} \n" +
                    " Source :: {2}  \n StackTrace :: {3}"
                    , ex.Message, ex.InnerException, ex.Source, ex.StackTrace);
                AppManager.Timber?.Log(LogSeverity.Info, exception);
                // Replaces the original exception, whose details are already logged above;
                // StartNFC catches this one and logs it again.
                throw new Exception("NFC not supported by device");
            }
        }

        public void StartNFC()
        {
            try
            {
                // Init runs again on every StartNFC while either field is null, for example on
                // each call on a device with no adapter.
                if (NFCdevice == null || forms == null)
                {
                    Init();
                }

                if (NFCdevice != null)
                {
                    // SingleTop with the activity's own class delivers the tag intent back to the
                    // running activity instance instead of creating a new one.
                    var intent = new Intent(Platform.CurrentActivity, Platform.CurrentActivity.GetType()).AddFlags(ActivityFlags.SingleTop);
                    // Dispatch covers tech, tag and NDEF discovery. Each inner tech array is one
                    // alternative, so tags exposing either Ndef or MifareClassic match.
                    NFCdevice.EnableForegroundDispatch(Platform.CurrentActivity, PendingIntent.GetActivity(Platform.CurrentActivity, 0, intent, 0), new IntentFilter[] { new IntentFilter(Android.Nfc.NfcAdapter.ActionTechDiscovered), new IntentFilter(Android.Nfc.NfcAdapter.ActionTagDiscovered), new IntentFilter(Android.Nfc.NfcAdapter.ActionNdefDiscovered) }, new string[][] { new string[] { "android.nfc.tech.Ndef" }, new string[] { "android.nfc.tech.MifareClassic" } });
                    // NFCFlag turns true only when an adapter exists and dispatch was enabled
                    // without throwing.
                    AppManager.NFCFlag = true;
                }
            }
            catch (Exception ex)
            {
                string exception = string.Format(
                    "Exception Occured StartNFC \n Message :: {0} \n InnerException :: {1} \n Source :: {2}  \n StackTrace :: {3}"
                    , ex.Message, ex.InnerException, ex.Source, ex.StackTrace);
                AppManager.Timber.Log(LogSeverity.Error, exception);
            }
        }

        public void StopNFC()
        {
            try
            {
                // With no adapter, nothing happens and NFCFlag keeps its current value.
                if (NFCdevice != null)
                {
                    NFCdevice.DisableForegroundDispatch(Platform.CurrentActivity);
                    try
                    {
                        if (NFCdevice != null)
                        {
                            NFCdevice.DisableForegroundDispatch(Platform.CurrentActivity);
                            AppManager.NFCFlag = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                string exception = string.Format(
                    "Exception Occured \n Message :: {0} \n InnerException :: {1} \n Source :: {2}  \n StackTrace :: {3}"
                    , ex.Message, ex.InnerException, ex.Source, ex.StackTrace);
                // This failure goes to logcat under the tag "xamarin", not through Timber.
                Android.Util.Log.Debug("xamarin", exception);
            }

        }

        public void ProcessIntent(object intent)
        {
            try
            {
                // Intents that arrive before StartNFC has resolved forms are dropped.
                if (forms != null)
                {
                    // The argument must be an Android Intent; any other type throws
                    // InvalidCastException, which is logged below.
                    forms.OnNewIntent(this, (Intent)intent);
                }
            }
            catch (Exception ex)
            {
                string exception = string.Format(
                    "Exception Occured \n Message :: {0} \n InnerException :: {1} \n Source :: {2}  \n StackTrace :: {3}"
                    , ex.Message, ex.InnerException, ex.Source, ex.StackTrace);
                AppManager.Timber.Log(LogSeverity.Error, exception);
            }
        }
    }
}
