/*
 * Static helpers that convert between strings, objects, byte arrays, dates, numbers and booleans.
 * Null or empty input mostly maps to null in the ToNullable and ToString overloads, or to an empty
 * string in the PLString overloads. The non-nullable overloads pass input straight to Convert and
 * throw on bad values. Date-only and time-only values come from formatting and reparsing, and a
 * TimeSpan object becomes today's date at that time. Only ToDateTimeString and ToDateString
 * consult user preferences.
 */
using System;

namespace lordaLix.RT
{
    public class TypeConvert
    {
        /// <summary>
        /// Read once when the class is first used; the conversions below keep using the preference
        /// object AppManager returned at that point.
        /// </summary>
        static UserPreferences ObjUserPreferences = AppManager.GetAppManager().GetUserPreferences();

        /// <summary>
        /// Decodes Base64 and is the inverse of ByteArrayToString. Null or empty input gives null,
        /// and malformed text throws FormatException.
        /// </summary>
        public static byte[] ToByteArray(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
                return null;

            return Convert.FromBase64String(stringValue);
        }

        /// <summary>
        /// Takes the ASCII bytes of ToString(), so characters outside ASCII become '?'. A string
        /// argument binds to the Base64 overload above at compile time, not to this one.
        /// </summary>
        public static byte[] ToByteArray(object objValue)
        {
            if (objValue == null)
                return null;

            return System.Text.Encoding.ASCII.GetBytes(objValue.ToString());
        }

        /// <summary>
        /// Drops the time of day by formatting to yyyy-MM-dd and reparsing: a value at 14:30:05
        /// becomes the same day at 00:00:00, with Kind Unspecified.
        /// </summary>
        public static DateTime? FormatToNullableDate(DateTime? dateValue)
        {
            if (dateValue == null)
                return null;

            return DateTime.Parse(dateValue.Value.ToString("yyyy-MM-dd"));
        }

        public static DateTime? FormatToNullableDate(DateTime dateValue)
        {
            return DateTime.Parse(dateValue.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Reparsing a bare HH:mm:ss string gives today's date at that time, so 14:30:05 on any day
        /// becomes today at 14:30:05.
        /// </summary>
        public static DateTime? FormatToNullableTime(DateTime? dateValue)
        {
            if (dateValue == null)
                return null;

            return DateTime.Parse(dateValue.Value.ToString("HH:mm:ss"));
        }

        public static DateTime? FormatToNullableTime(DateTime dateValue)
        {
            return DateTime.Parse(dateValue.ToString("HH:mm:ss"));

        }

        /// <summary>
        /// Parses through Convert.ToDateTime using the current culture.
        /// </summary>
        public static DateTime? ToNullableDate(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
                return null;

            return Convert.ToDateTime(stringValue);
        }

        /// <summary>
        /// A TimeSpan is rendered as hh:mm:ss and parsed, giving today at that time. A DateTime
        /// passes through unchanged, and other objects go to Convert.ToDateTime, where DBNull.Value
        /// throws InvalidCastException. A FormatException reaches the caller.
        /// </summary>
        public static DateTime? ToNullableDate(object objValue)
        {
            try
            {
                if (objValue == null)
                    return null;
                if (objValue.GetType().FullName.Equals("System.TimeSpan"))
                {
                    return DateTime.Parse(((TimeSpan)objValue).ToString());
                }

                return Convert.ToDateTime(objValue);
            }
            catch (FormatException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gives the same result as ToNullableDate(string).
        /// </summary>
        public static DateTime? ToNullableDateTime(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
                return null;

            return Convert.ToDateTime(stringValue);

        }

        /// <summary>
        /// Follows the same steps as ToNullableDate(object); the name does not change the result.
        /// </summary>
        public static DateTime? ToNullableDateTime(object objValue)
        {
            try
            {
                if (objValue == null)
                    return null;
                if (objValue.GetType().FullName.Equals("System.TimeSpan"))
                {
                    return DateTime.Parse(((TimeSpan)objValue).ToString());
                }

                return Convert.ToDateTime(objValue);

            }
            catch (FormatException e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Gives the same result as ToNullableDate(string).
        /// </summary>
        public static DateTime? ToNullableTime(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
                return null;
            return Convert.ToDateTime(stringValue);
        }

        /// <summary>
        /// Follows the same steps as ToNullableDate(object), so a non-TimeSpan value keeps its date
        /// part.
        /// </summary>
        public static DateTime? ToNullableTime(object objValue)
        {
            try
            {
                if (objValue == null)
                    return null;
                if (objValue.GetType().FullName.Equals("System.TimeSpan"))
                {
                    return DateTime.Parse(((TimeSpan)objValue).ToString());
                }

                return Convert.ToDateTime(objValue);
            }
            catch (FormatException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// A null argument throws InvalidOperationException from .Value; FormatToNullableDate
        /// handles nullable input.
        /// </summary>
        public static DateTime FormatToDate(DateTime? dateValue)
        {
            return DateTime.Parse(dateValue.Value.ToString("yyyy-MM-dd"));
        }

        public static DateTime FormatToDate(DateTime dateValue)
        {
            return DateTime.Parse(dateValue.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// As with FormatToNullableTime, the result carries today's date, and a null argument
        /// throws.
        /// </summary>
        public static DateTime FormatToTime(DateTime? dateValue)
        {
            return DateTime.Parse(dateValue.Value.ToString("HH:mm:ss"));
        }

        public static DateTime FormatToTime(DateTime dateValue)
        {
            return DateTime.Parse(dateValue.ToString("HH:mm:ss"));
        }

        /// <summary>
        /// Convert.ToDateTime returns DateTime.MinValue for null but throws FormatException for an
        /// empty string.
        /// </summary>
        public static DateTime ToDate(string stringValue)
        {
            return Convert.ToDateTime(stringValue);
        }

        /// <summary>
        /// A null argument throws NullReferenceException from GetType, and a TimeSpan becomes today
        /// at that time.
        /// </summary>
        public static DateTime ToDate(object objValue)
        {
            if (objValue.GetType().FullName.Equals("System.TimeSpan"))
            {
                return DateTime.Parse(((TimeSpan)objValue).ToString());
            }

            return Convert.ToDateTime(objValue);
        }

        /// <summary>
        /// Null and empty input both give DateTime.MinValue, because Convert.ToDateTime(null) binds
        /// to the string overload.
        /// </summary>
        public static DateTime ToDateTime(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
                return Convert.ToDateTime(null);

            return Convert.ToDateTime(stringValue);
        }

        public static DateTime ToDateTime(object objValue)
        {
            if (objValue.GetType().FullName.Equals("System.TimeSpan"))
            {
                return DateTime.Parse(((TimeSpan)objValue).ToString());
            }
            else
            {
                return Convert.ToDateTime(objValue);
            }

        }

        public static DateTime ToTime(string stringValue)
        {
            return Convert.ToDateTime(stringValue);
        }

        public static DateTime ToTime(object objValue)
        {
            if(objValue.GetType().FullName.Equals("System.TimeSpan"))
            {
                return DateTime.Parse(((TimeSpan)objValue).ToString());
            }

            return Convert.ToDateTime(objValue);
        }

        /// <summary>
        /// Parses with the current culture's decimal separator, not Pref_DecimalSep, and a null
        /// string gives 0.
        /// </summary>
        public static double ToDouble(string stringValue)
        {
            return Convert.ToDouble(stringValue);
        }


        /// <summary>
        /// Uses the user's date-time pattern; the fixed fallback applies only when that preference
        /// is null. With the default preferences this gives "dd-MM-yyyy HH:mm:ss", a 24-hour clock.
        /// </summary>
        public static string ToDateTimeString(DateTime dt)
        {
            if (ObjUserPreferences.Pref_DateTime != null)
            {
                return dt.ToString(ObjUserPreferences.Pref_DateTime);
            }
            else
            {
                // The fallback puts the month first, the reverse of the day-first default
                // preference.
                return dt.ToString("MM-dd-yyyy HH:mm:ss");
            }
        }

        public static double ToDouble(object objValue)
        {
            return Convert.ToDouble(objValue);
        }

        public static double? ToNullableDouble(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
                return null;

            return Convert.ToDouble(stringValue);
        }

        public static double? ToNullableDouble(object objValue)
        {
            try
            {
                if (objValue == null)
                    return null;
                return Convert.ToDouble(objValue);

            }
            catch (FormatException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Fractional text such as "1.5" throws FormatException instead of rounding.
        /// </summary>
        public static int? ToNullableInt(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
                return null;
            return Convert.ToInt32(stringValue);
        }

        public static int? ToNullableInt(object objValue)
        {
            try
            {
                if (objValue == null)
                    return null;
                return Convert.ToInt32(objValue);
            }
            catch (FormatException e)
            {
                throw e;
            }
        }

        public static int ToInt(string stringValue)
        {
            return Convert.ToInt32(stringValue);
        }

        /// <summary>
        /// Numeric objects round to nearest with halves to even: 2.5 gives 2 and 3.5 gives 4. A
        /// null argument gives 0.
        /// </summary>
        public static int ToInt(object objValue)
        {
            return Convert.ToInt32(objValue);
        }

        /// <summary>
        /// Null gives an empty string, unlike the ToString overloads, which return null.
        /// </summary>
        public static string ByteArrayToString(byte[] byteValue)
        {
            if (byteValue == null)
                return "";

            return Convert.ToBase64String(byteValue);
        }

        /// <summary>
        /// The PL variants return "" for null where the matching ToString variants return null.
        /// Both use the fixed yyyy-MM-dd HH:mm:ss layout, independent of user preferences.
        /// </summary>
        public static string DateTimeToPLString(DateTime? dateValue)
        {
            if (dateValue == null)
                return "";
            return dateValue.Value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string DateTimeToString(DateTime? dateValue)
        {
            if (dateValue == null)
                return null;

            return dateValue.Value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string DateTimeToString(DateTime dateValue)
        {
            return dateValue.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string DateToPLString(DateTime? dateValue)
        {
            if (dateValue == null)
                return "";

            return dateValue.Value.ToString("yyyy-MM-dd");
        }

        public static string DateToString(DateTime? dateValue)
        {
            if (dateValue == null)
                return null;
            return dateValue.Value.ToString("yyyy-MM-dd");
        }

        public static string DateToString(DateTime dateValue)
        {
            return dateValue.ToString("yyyy-MM-dd");
        }

        public static string TimeToPLString(DateTime? timeValue)
        {
            if (timeValue == null)
                return "";

            return timeValue.Value.ToString("HH:mm:ss");
        }

        public static string TimeToString(DateTime? timeValue)
        {
            if (timeValue == null)
                return null;

            return timeValue.Value.ToString("HH:mm:ss");
        }

        public static string TimeToString(DateTime timeValue)
        {
            return timeValue.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Formatted with the current culture, so the decimal separator follows that culture.
        /// </summary>
        public static string ToPLString(double? dblValue)
        {
            if (dblValue == null)
                return "";
            return dblValue.Value.ToString();
        }

        public static string ToDateString(DateTime dt)
        {
            if (ObjUserPreferences.Pref_Date != null)
            {
                return dt.ToString(ObjUserPreferences.Pref_Date);
            }
            else
            {
                return dt.ToString("MM-dd-yyyy");
            }
        }

        public static string ToPLString(int? intValue)
        {
            if (intValue == null)
                return "";

            return intValue.Value.ToString();
        }

        public static string ToString(byte[] byteValue)
        {
            if (byteValue == null)
                return null;

            return byteValue.ToString();
        }

        public static string ToString(double? dblValue)
        {
            if (dblValue == null)
                return null;
            return dblValue.Value.ToString();
        }

        public static string ToString(double dblValue)
        {
            return dblValue.ToString();
        }

        public static string ToString(int? intValue)
        {
            if (intValue == null)
                return null;

            return intValue.Value.ToString();
        }

        public static string ToString(int intValue)
        {
            return intValue.ToString();
        }

        /// <summary>
        /// Null and empty input both come back as "", never as null.
        /// </summary>
        public static string ToString(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
                return "";

            return stringValue;
        }

        /// <summary>
        /// True only for y, yes or 1 in any letter case; null, "true" and "TRUE" all give false.
        /// </summary>
        public static bool ToBoolean(string value)
        {
            return string.Equals(value, "y", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "1", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Writes uppercase Y or N, which ToBoolean reads back to the same value.
        /// </summary>
        public static string ToYorN(bool value)
        {
            return value ? "Y" : "N";
        }
    }
}
