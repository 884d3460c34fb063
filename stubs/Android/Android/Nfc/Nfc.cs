// Stand-in for Mono.Android: Android.Nfc (NFC adapter and manager).
using Android.App;
using Android.Content;

namespace Android.Nfc
{
    /// <summary>The device's NFC adapter: it records whether foreground dispatch is on and for which activity.</summary>
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraId = "android.nfc.extra.ID";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

        public bool IsEnabled { get; set; } = true;
        public Activity ForegroundActivity { get; private set; }
        public PendingIntent ForegroundIntent { get; private set; }

        /// <summary>
        /// Filters and tech lists are ignored and nothing is checked, whereas Android filters by
        /// them and throws unless the activity is resumed.
        /// </summary>
        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            ForegroundActivity = activity;
            ForegroundIntent = intent;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            if (ForegroundActivity == activity)
            {
                ForegroundActivity = null;
                ForegroundIntent = null;
            }
        }
    }

    public sealed class NfcManager : Java.Lang.Object
    {
        public NfcManager(NfcAdapter defaultAdapter)
        {
            DefaultAdapter = defaultAdapter;
        }

        public NfcAdapter DefaultAdapter { get; }
    }
}

namespace Android.Nfc
{
    /// <summary>A discovered tag: its id, the technologies it supports and, for an NDEF tag, its NDEF state.</summary>
    public sealed class Tag : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly byte[] id;
        readonly string[] techList;

        /// <summary>Made by the NFC service (the host) when a tag is discovered.</summary>
        public Tag(byte[] id, string[] techList, NdefMessage ndefMessage, int maxSize, bool writable)
        {
            this.id = id;
            this.techList = techList;
            NdefMessage = ndefMessage;
            MaxSize = maxSize;
            IsWritable = writable;
        }

        internal NdefMessage NdefMessage { get; }
        internal int MaxSize { get; }
        internal bool IsWritable { get; }

        public byte[] GetId() => id;
        public string[] GetTechList() => techList;
    }

    public sealed class NdefMessage : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly NdefRecord[] records;

        public NdefMessage(NdefRecord[] records)
        {
            if (records == null || records.Length == 0)
                throw new Java.Lang.IllegalArgumentException("must have at least one record");
            // Null entries in the array are accepted here; Android throws NullPointerException for
            // them.
            this.records = records;
        }

        public NdefRecord[] GetRecords() => records;
    }

    public sealed class NdefRecord : Java.Lang.Object, Android.OS.IParcelable
    {
        public const short TnfEmpty = 0;
        public const short TnfWellKnown = 1;
        public const short TnfMimeMedia = 2;
        public const short TnfAbsoluteUri = 3;
        public const short TnfExternalType = 4;
        public const short TnfUnknown = 5;
        public const short TnfUnchanged = 6;

        readonly byte[] type;
        readonly byte[] id;
        readonly byte[] payload;

        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            // Only the TNF range is checked; Android also rejects fields that do not fit the TNF.
            if (tnf < 0 || tnf > 7)
                throw new Java.Lang.IllegalArgumentException("TNF out of range " + tnf);
            Tnf = tnf;
            this.type = type ?? new byte[0];
            this.id = id ?? new byte[0];
            this.payload = payload ?? new byte[0];
        }

        public short Tnf { get; }

        public byte[] GetTypeInfo() => type;
        public byte[] GetId() => id;
        public byte[] GetPayload() => payload;
    }
}

namespace Android.Nfc.Tech
{
    /// <summary>NDEF access to a tag that supports it.</summary>
    public sealed class Ndef : Java.Lang.Object
    {
        readonly Tag tag;

        Ndef(Tag tag)
        {
            this.tag = tag;
        }

        /// <summary>The tag's NDEF technology, or null when its tech list has no Ndef.</summary>
        public static Ndef Get(Tag tag) => tag != null && System.Array.IndexOf(tag.GetTechList() ?? new string[0], "android.nfc.tech.Ndef") >= 0 ? new Ndef(tag) : null;

        public Tag Tag => tag;
        public bool IsConnected { get; private set; }
        public bool IsWritable => tag.IsWritable;
        public int MaxSize => tag.MaxSize;
        public NdefMessage CachedNdefMessage => tag.NdefMessage;

        /// <summary>
        /// Connect and Close only flip the flag; Android does tag I/O and can throw when the tag is
        /// gone.
        /// </summary>
        public void Connect() => IsConnected = true;
        public void Close() => IsConnected = false;
    }
}
