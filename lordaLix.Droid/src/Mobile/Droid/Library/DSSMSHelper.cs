/*
 * Checks for a telephony radio and sends SMS in two ways. SendSMS_Intent hands the number and text
 * to the device's messaging app, and SendSMS_Background sends directly through SmsManager.
 * SMSSentReceiver turns send-status broadcasts into toasts. SendSMS_Background reads the instance
 * field ObjSms_VM, while SendSMS_Intent keeps its options in the static sms field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Widget;
using lordaLix.RT;

using Plugin.CurrentActivity;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Mobile.Droid.Library.DSSMSHelper))]
namespace Mobile.Droid.Library
{
    public class DSSMSHelper : ISMSController
    {
        private Sms_VM ObjSms_VM;
        private static Sms_VM sms;
        public DSSMSHelper()
        {
        }

        /// <summary>
        /// Returns true for any phone type other than None, such as GSM, CDMA or SIP. It does not
        /// check for a SIM or a granted permission.
        /// </summary>
        public bool CanSendSms()
        {
            try
            {
                var manager = (TelephonyManager)Platform.CurrentActivity.GetSystemService(Context.TelephonyService);
                if (manager.PhoneType != PhoneType.None)
                {
                    AppManager.Timber.Log(LogSeverity.Info, "DSSMSHelper:CanSendSms : True");
                    return true;
                }
                AppManager.Timber.Log(LogSeverity.Info, "DSSMSHelper:CanSendSms : False");
                return false;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "DSSMSHelper:CanSendSms :", ex);
                throw ex;
            }
        }

        void SendSMS_Background()
        {
            try
            {
                if (CanSendSms())
                {
                    if (ObjSms_VM.sms_to != null)
                    {

                        SmsManager smsManager = SmsManager.Default;
                        // DivideMessage splits the text into parts that each fit one SMS, and the
                        // parts are sent as one multipart message.
                        IList<string> messages = smsManager.DivideMessage(ObjSms_VM.msg);
                        IList<PendingIntent> pendingIntents = new List<PendingIntent>();
                        var intent = new Intent("SMS_SENT");
                        // The status list holds a single broadcast with action SMS_SENT, created
                        // with flags 0.
                        PendingIntent sentPI = PendingIntent.GetBroadcast(Platform.CurrentActivity, 0, intent, 0);
                        pendingIntents.Add(sentPI);
                        // Recipients are separated by commas and are not trimmed, so "a, b" sends
                        // to "a" and " b". Each recipient gets the whole message.
                        string[] _smsTo = ObjSms_VM.sms_to.Split(',');

                        foreach (var item in _smsTo)
                        {
                            smsManager.SendMultipartTextMessage(item, null, messages, pendingIntents, null);
                        }
                        // The toast appears once the send calls return, before any delivery status
                        // comes back.
                        Toast.MakeText(Platform.CurrentActivity, "SMS Sent!", ToastLength.Short).Show();
                    }

                }
            }
            catch (Exception ex)
            {
                // Shows a failure toast and then rethrows to the caller.
                Toast.MakeText(Platform.CurrentActivity, "SMS faild, please try again later!", ToastLength.Short).Show();
                throw ex;
            }
        }

        public Task SendSMS_Intent(Sms_VM options)
        {
            try
            {
                sms = options;
                // With a null or empty sms_to, nothing is started, but a completed task is still
                // returned.
                if (!string.IsNullOrEmpty(options.sms_to))
                {
                    // The recipients go into the smsto: Uri as given, and the text travels in the
                    // sms_body extra for the messaging app to prefill.
                    Android.Net.Uri smsUri = Android.Net.Uri.Parse("smsto:" + options.sms_to);
                    Intent smsIntent = new Intent(Intent.ActionSendto, smsUri);
                    smsIntent.PutExtra("sms_body", options.msg);
                    // Request code 0 is used. The returned task is already complete and does not
                    // wait for the user to send.
                    Platform.CurrentActivity.StartActivityForResult(smsIntent, 0);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Exported = false, so the receiver accepts broadcasts only from within this app. A result
    /// code not listed below shows no toast.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class SMSSentReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            switch ((int)ResultCode)
            {
                case (int)Result.Ok:
                    Toast.MakeText(Platform.CurrentActivity, "SMS has been sent", ToastLength.Short).Show();
                    break;
                case (int)SmsResultError.GenericFailure:
                    Toast.MakeText(Platform.CurrentActivity, "Generic Failure", ToastLength.Short).Show();
                    break;
                case (int)SmsResultError.NoService:
                    Toast.MakeText(Platform.CurrentActivity, "No Service", ToastLength.Short).Show();
                    break;
                case (int)SmsResultError.NullPdu:
                    Toast.MakeText(Platform.CurrentActivity, "Null PDU", ToastLength.Short).Show();
                    break;
                case (int)SmsResultError.RadioOff:
                    Toast.MakeText(Platform.CurrentActivity, "Radio Off", ToastLength.Short).Show();
                    break;
            }
        }
    }
}
