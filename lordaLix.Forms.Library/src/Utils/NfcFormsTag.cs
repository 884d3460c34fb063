using System.Collections.Generic;

namespace lordaLix.Forms.Library.Utils
{
    /// <summary>
    /// A tag read by the NFC reader, with its NDEF message (null when the tag has none).
    /// </summary>
    public class NfcFormsTag
    {
        public byte[] Id { get; set; }
        public bool IsConnected { get; set; }
        public bool IsWriteable { get; set; }
        public int MaxSize { get; set; }
        public string[] TechList { get; set; }
        public NdefMessage NdefMessage { get; set; }
    }

    /// <summary>
    /// The records of an NDEF message, in tag order.
    /// </summary>
    public class NdefMessage : List<NdefRecord>
    {
    }

    /// <summary>
    /// NDEF type name format (TNF), the 3-bit field of a record header.
    /// </summary>
    public enum NdefTypeNameFormat
    {
        Empty = 0,
        NfcRtd = 1,
        Mime = 2,
        Uri = 3,
        ExternalRtd = 4,
        Unknown = 5,
        Unchanged = 6,
        Reserved = 7
    }

    public class NdefRecord
    {
        public NdefTypeNameFormat TypeNameFormat { get; set; }
        public byte[] Type { get; set; }
        public byte[] Id { get; set; }
        public byte[] Payload { get; set; }

        /// <summary>
        /// NDEF rules: an Empty record has no type, id or payload; Unknown and Unchanged records
        /// have no type; the other formats need a type. Reserved is never valid.
        /// </summary>
        public bool CheckIfValid()
        {
            bool hasType = Type != null && Type.Length > 0;
            switch (TypeNameFormat)
            {
                case NdefTypeNameFormat.Empty:
                    return !hasType && (Id == null || Id.Length == 0) && (Payload == null || Payload.Length == 0);
                case NdefTypeNameFormat.Unknown:
                case NdefTypeNameFormat.Unchanged:
                    return !hasType;
                case NdefTypeNameFormat.Reserved:
                    return false;
                default:
                    return hasType;
            }
        }
    }
}
