/*
 * A binding converter from text to a Xamarin.Forms Color, shared through the static Instance. A
 * null or empty value gives black, and "Accent" and "Blue" map directly. Any casing of "gray"
 * becomes "Gray", and every other value goes to ColorTypeConverter. A value that
 * ColorTypeConverter rejects is logged as a warning and yields Color.Default. ConvertBack always
 * returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using lordaLix.RT;

namespace lordaLix.Forms.Library
{
    public class StringToColorConverter : IValueConverter
    {
        public static StringToColorConverter Instance { get { return InstanceField; } }

        public static readonly StringToColorConverter InstanceField = new StringToColorConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                ColorTypeConverter TypeConverter = new ColorTypeConverter();
                string strValue = System.String.Empty;
                // Null is turned into "", so it takes the black case rather than reaching
                // value.ToString() in the default branch.
                if (value != null)
                {
                    strValue = value.ToString();
                }
                switch (strValue)
                {
                    case "":
                        return Color.Black;
                    case "Accent":
                        return Color.Accent;
                    case "Blue":
                        return Color.Blue;
                    default:
                        string colorValue = value.ToString();
                        // Only gray is normalized, so "GRAY" reaches the type converter as "Gray".
                        // Other strings are passed on unchanged.
                        if (colorValue.ToLower().Equals("gray"))
                        {
                            colorValue = "Gray";
                        }
                        return TypeConverter.ConvertFrom(colorValue.ToString());
                }
            }
            catch (Exception Exp)
            {
                AppManager.Timber.Log(LogSeverity.Warning, "StringToColorConverter.Convert" + Exp.Message);
                return Color.Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
