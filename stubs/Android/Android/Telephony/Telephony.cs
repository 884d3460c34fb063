// Stand-in for Mono.Android: Android.Telephony (telephony manager, SMS).
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.Telephony
{
    public enum PhoneType
    {
        Cdma = 2,
        Gsm = 1,
        None = 0,
        Sip = 3,
    }

    public enum SmsResultError
    {
        GenericFailure = 1,
        NoService = 4,
        NullPdu = 3,
        RadioOff = 2,
    }

    /// <summary>The telephony service: the device's radio (PhoneType None for a device without one).</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        readonly PhoneType phoneType;

        public TelephonyManager(PhoneType phoneType)
        {
            this.phoneType = phoneType;
        }

        public virtual PhoneType PhoneType => phoneType;
    }

    /// <summary>Splits messages as SMS does (160 characters a part) and records what it is asked to send.</summary>
    public class SmsManager : Java.Lang.Object
    {
        public static SmsManager Default { get; } = new SmsManager();

        public IList<(string Destination, IList<string> Parts)> Sent { get; } = new List<(string, IList<string>)>();

        public virtual IList<string> DivideMessage(string text)
        {
            var parts = new List<string>();
            if (text == null)
                return parts;
            if (text.Length <= 160)
            {
                parts.Add(text);
                return parts;
            }
            for (int i = 0; i < text.Length; i += 153)
                parts.Add(text.Substring(i, Math.Min(153, text.Length - i)));
            return parts;
        }

        public virtual void SendMultipartTextMessage(string destinationAddress, string scAddress, IList<string> parts, IList<PendingIntent> sentIntents, IList<PendingIntent> deliveryIntents)
        {
            Sent.Add((destinationAddress, parts));
        }
    }
}
