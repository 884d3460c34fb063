/*
 * Builds Tag objects and intents by hand, feeds them to NfcForms.OnNewIntent, and checks the
 * NfcFormsTag raised through NewTag. The cases are an NDEF tag with two records, an intent that
 * carries its own NDEF messages beside the tag's cached one, a tag with no NDEF support, and an
 * intent with no tag.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Nfc;
using lordaLix.Droid.Library.Utils;
using lordaLix.Forms.Library.Utils;
using Xunit;

namespace lordaLix.Tests.Droid
{
    /// <summary>
    /// A tag intent from foreground dispatch becomes one NfcFormsTag raised through NewTag, which
    /// NFCPlugin sends to the page.
    /// </summary>
    [Collection("Droid")]
    public class NfcFormsTests
    {
        /// <summary>
        /// Collects every NfcFormsTag that NewTag raises while OnNewIntent handles the intent, so
        /// callers can assert how many were raised as well as their contents. The handler is
        /// attached before the call so that events raised during it are not missed.
        /// </summary>
        static List<NfcFormsTag> Read(Intent intent)
        {
            var tags = new List<NfcFormsTag>();
            var forms = new NfcForms();
            forms.NewTag += (s, e) => tags.Add(e);
            forms.OnNewIntent(null, intent);
            return tags;
        }

        [Fact]
        public void NdefTagComesWithItsStateAndRecordsInOrder()
        {
            // One TnfWellKnown record with a type, id and payload, and one TnfEmpty record whose
            // type, id and payload are all null. Both are expected back in this order and both
            // valid.
            var text = new Android.Nfc.NdefRecord(Android.Nfc.NdefRecord.TnfWellKnown, new byte[] { 0x54 }, new byte[] { 1 }, new byte[] { 2, 0x65, 0x6e, 0x68, 0x69 });
            var empty = new Android.Nfc.NdefRecord(Android.Nfc.NdefRecord.TnfEmpty, null, null, null);
            // The arguments map, as the assertions below show, to Id, TechList, the cached NDEF
            // message, MaxSize and IsWriteable.
            var tag = new Tag(new byte[] { 0x04, 0xA2 }, new[] { "android.nfc.tech.NfcA", "android.nfc.tech.Ndef" }, new Android.Nfc.NdefMessage(new[] { text, empty }), 137, true);
            var intent = new Intent(NfcAdapter.ActionNdefDiscovered).PutExtra(NfcAdapter.ExtraTag, tag);

            NfcFormsTag read = Assert.Single(Read(intent));

            Assert.Equal(new byte[] { 0x04, 0xA2 }, read.Id);
            Assert.Equal(new[] { "android.nfc.tech.NfcA", "android.nfc.tech.Ndef" }, read.TechList);
            Assert.True(read.IsWriteable);
            Assert.Equal(137, read.MaxSize);
            Assert.Equal(2, read.NdefMessage.Count);
            // TnfWellKnown is expected to come out as NfcRtd on the Forms side.
            Assert.Equal(NdefTypeNameFormat.NfcRtd, read.NdefMessage[0].TypeNameFormat);
            Assert.Equal(new byte[] { 0x54 }, read.NdefMessage[0].Type);
            Assert.Equal(new byte[] { 1 }, read.NdefMessage[0].Id);
            Assert.Equal(new byte[] { 2, 0x65, 0x6e, 0x68, 0x69 }, read.NdefMessage[0].Payload);
            Assert.True(read.NdefMessage[0].CheckIfValid());
            Assert.Equal(NdefTypeNameFormat.Empty, read.NdefMessage[1].TypeNameFormat);
            Assert.True(read.NdefMessage[1].CheckIfValid());
        }

        [Fact]
        public void MessageCarriedByTheIntentComesBeforeTheTagsCachedOne()
        {
            // The two messages use different record formats, so the format of the record that is
            // read shows which message was used: MimeMedia would mean the tag's cached message,
            // Uri the message the intent carries.
            var cached = new Android.Nfc.NdefMessage(new[] { new Android.Nfc.NdefRecord(Android.Nfc.NdefRecord.TnfMimeMedia, new byte[] { 0x61 }, null, new byte[] { 9 }) });
            var carried = new Android.Nfc.NdefMessage(new[] { new Android.Nfc.NdefRecord(Android.Nfc.NdefRecord.TnfAbsoluteUri, new byte[] { 0x62 }, null, new byte[] { 8 }) });
            var tag = new Tag(new byte[] { 7 }, new[] { "android.nfc.tech.Ndef" }, cached, 64, false);
            var intent = new Intent(NfcAdapter.ActionNdefDiscovered).PutExtra(NfcAdapter.ExtraTag, tag).PutExtra(NfcAdapter.ExtraNdefMessages, new Android.OS.IParcelable[] { carried });

            NfcFormsTag read = Assert.Single(Read(intent));

            // Only one record is expected, so the two messages are not merged.
            Assert.Equal(NdefTypeNameFormat.Uri, Assert.Single(read.NdefMessage).TypeNameFormat);
            // IsWriteable still comes from the tag, which is false here.
            Assert.False(read.IsWriteable);
        }

        [Fact]
        public void TagWithoutNdefHasNoMessageAndNoNdefState()
        {
            // A tech-discovered intent for a tag with a MifareClassic tech only and no cached
            // message.
            var tag = new Tag(new byte[] { 1, 2, 3, 4 }, new[] { "android.nfc.tech.MifareClassic" }, null, 0, false);

            NfcFormsTag read = Assert.Single(Read(new Intent(NfcAdapter.ActionTechDiscovered).PutExtra(NfcAdapter.ExtraTag, tag)));

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, read.Id);
            // With no NDEF the message is expected to be null rather than an empty list, with
            // IsConnected false and MaxSize 0.
            Assert.Null(read.NdefMessage);
            Assert.False(read.IsConnected);
            Assert.Equal(0, read.MaxSize);
        }

        [Fact]
        public void IntentWithoutTagRaisesNothing()
        {
            // An intent with no ExtraTag is expected to raise no event at all.
            Assert.Empty(Read(new Intent(NfcAdapter.ActionTagDiscovered)));
        }
    }
}
