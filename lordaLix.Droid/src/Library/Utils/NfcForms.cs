using System;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using lordaLix.Forms.Library.Utils;
using lordaLix.RT;

namespace lordaLix.Droid.Library.Utils
{
    /// <summary>
    /// The Android NFC reader behind INfcForms: the tag intents that foreground dispatch
    /// (DSNFCHelper.StartNFC) sends back to the activity come here, and each tag is raised as a
    /// NfcFormsTag through NewTag.
    /// </summary>
    public class NfcForms : INfcForms
    {
        public event EventHandler<NfcFormsTag> NewTag;

        public NfcForms()
        {
        }

        /// <summary>
        /// Intents without a tag are ignored. The NDEF message is the first one the intent carries,
        /// else the one the tag had when it was discovered; a tag without NDEF gives null.
        /// </summary>
        public void OnNewIntent(object sender, Intent intent)
        {
            try
            {
                Tag tag = intent?.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
                if (tag == null)
                {
                    return;
                }

                Ndef ndef = Ndef.Get(tag);
                NfcFormsTag nfcTag = new NfcFormsTag()
                {
                    Id = tag.GetId(),
                    TechList = tag.GetTechList(),
                    IsConnected = ndef != null && ndef.IsConnected,
                    IsWriteable = ndef != null && ndef.IsWritable,
                    MaxSize = ndef != null ? ndef.MaxSize : 0
                };

                Android.Nfc.NdefMessage message = null;
                var messages = intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages);
                if (messages != null && messages.Length > 0)
                {
                    message = messages[0] as Android.Nfc.NdefMessage;
                }
                if (message == null && ndef != null)
                {
                    message = ndef.CachedNdefMessage;
                }
                nfcTag.NdefMessage = ToNdefMessage(message);

                NewTag?.Invoke(sender, nfcTag);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[NfcForms.OnNewIntent] Exception ", ex);
            }
        }

        /// <summary>
        /// Records keep their order; the type name format is the record header's 3-bit TNF.
        /// </summary>
        private static lordaLix.Forms.Library.Utils.NdefMessage ToNdefMessage(Android.Nfc.NdefMessage message)
        {
            if (message == null)
            {
                return null;
            }
            var result = new lordaLix.Forms.Library.Utils.NdefMessage();
            foreach (Android.Nfc.NdefRecord record in message.GetRecords())
            {
                result.Add(new lordaLix.Forms.Library.Utils.NdefRecord()
                {
                    TypeNameFormat = (NdefTypeNameFormat)(record.Tnf & 0x07),
                    Type = record.GetTypeInfo(),
                    Id = record.GetId(),
                    Payload = record.GetPayload()
                });
            }
            return result;
        }
    }
}
