// Stand-in for Mono.Android: Java.Util (Locale, Random, Calendar, TimeZone), Java.Util.Zip and Java.Util.Jar.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        readonly CultureInfo culture;

        public Locale(string language)
        {
            culture = new CultureInfo(language);
        }

        Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture);

        public string DisplayName => culture.DisplayName;
        public string Language => culture.TwoLetterISOLanguageName;

        public override string ToString() => culture.Name.Replace('-', '_');
    }

    public class Random : Java.Lang.Object
    {
        readonly System.Random random = new System.Random();

        public virtual int NextInt(int bound)
        {
            if (bound <= 0)
                throw new Java.Lang.IllegalArgumentException("bound must be positive");
            return random.Next(bound);
        }
    }

    public abstract class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default => new HostTimeZone(TimeZoneInfo.Local);

        internal abstract TimeZoneInfo Info { get; }

        sealed class HostTimeZone : TimeZone
        {
            readonly TimeZoneInfo info;

            public HostTimeZone(TimeZoneInfo info)
            {
                this.info = info;
            }

            internal override TimeZoneInfo Info => info;
        }
    }

    public enum CalendarField
    {
        DayOfMonth = 5,
        HourOfDay = 11,
        Millisecond = 14,
        Minute = 12,
        Month = 2,
        Second = 13,
        Year = 1,
    }

    /// <summary>A Gregorian calendar in a time zone (months counted from 0, as in Java).</summary>
    public abstract class Calendar : Java.Lang.Object
    {
        public static Calendar GetInstance(TimeZone zone) => new GregorianCalendar(zone);

        public abstract long TimeInMillis { get; set; }

        public abstract void Set([Android.Runtime.GeneratedEnum] CalendarField field, int value);

        sealed class GregorianCalendar : Calendar
        {
            readonly TimeZoneInfo zone;
            DateTime local;

            public GregorianCalendar(TimeZone zone)
            {
                this.zone = zone.Info;
                local = TimeZoneInfo.ConvertTime(DateTime.UtcNow, this.zone);
            }

            public override long TimeInMillis
            {
                get => new DateTimeOffset(local, zone.GetUtcOffset(local)).ToUnixTimeMilliseconds();
                set => local = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(value), zone).DateTime;
            }

            public override void Set(CalendarField field, int value)
            {
                switch (field)
                {
                    case CalendarField.Year: local = local.AddYears(value - local.Year); break;
                    // Months are counted from 0, so Set(Month, 1) moves to February; AddMonths
                    // clamps the day, turning 31 January into 28 February in a common year, where
                    // Java's lenient calendar rolls over into March.
                    case CalendarField.Month: local = local.AddMonths(value - (local.Month - 1)); break;
                    case CalendarField.DayOfMonth: local = local.AddDays(value - local.Day); break;
                    case CalendarField.HourOfDay: local = local.AddHours(value - local.Hour); break;
                    case CalendarField.Minute: local = local.AddMinutes(value - local.Minute); break;
                    case CalendarField.Second: local = local.AddSeconds(value - local.Second); break;
                    case CalendarField.Millisecond: local = local.AddMilliseconds(value - local.Millisecond); break;
                }
            }
        }
    }
}

namespace Java.Util.Jar
{
    public class Attributes : Java.Lang.Object
    {
    }
}

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool IsDirectory => Name.EndsWith("/");
        public long Size { get; internal set; } = -1;
    }

    /// <summary>Reads the entries of a zip archive one after another; Read reads the current entry's data.</summary>
    public class ZipInputStream : Java.IO.FilterInputStream
    {
        readonly ZipArchive archive;
        int next;
        Stream entryStream;

        public ZipInputStream(Stream @in)
            : base(@in)
        {
            archive = new ZipArchive(@in, ZipArchiveMode.Read, true);
        }

        public ZipEntry NextEntry
        {
            get
            {
                CloseEntry();
                if (next >= archive.Entries.Count)
                    return null;
                ZipArchiveEntry entry = archive.Entries[next++];
                if (!entry.FullName.EndsWith("/"))
                    entryStream = entry.Open();
                return new ZipEntry(entry.FullName) { Size = entry.Length };
            }
        }

        public override int Read(byte[] b, int off, int len)
        {
            if (entryStream == null)
                return -1;
            int n = entryStream.Read(b, off, len);
            return n == 0 && len > 0 ? -1 : n;
        }

        public virtual void CloseEntry()
        {
            entryStream?.Dispose();
            entryStream = null;
        }

        public override void Close()
        {
            CloseEntry();
            archive.Dispose();
            base.Close();
        }
    }
}
