/*
 * Turns a bound value into a Xamarin.Forms Color, matching on its text. Empty text, including a
 * null value, gives the default colour; "Accent" gives the accent colour; any other text is parsed
 * by ColorTypeConverter. If conversion throws, the error is logged through Timber and the default
 * colour is returned, so a bad string does not escape the binding. Converting back always returns
 * null.
 */
using System;
using System.Globalization;

using lordaLix.RT;
using static lordaLix.RT.AppManager;

using Xamarin.Forms;

namespace lordaLix.Login.Utils {
    public class StringToColorConverter : IValueConverter {
        /// <summary>
        /// A shared instance lets bindings reuse one converter instead of creating their own.
        /// </summary>
        public static StringToColorConverter Instance { get; } = new StringToColorConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            object result;
            try {
                ColorTypeConverter converter = new ColorTypeConverter();
                string color = string.Empty;
                if (value != null) color = value.ToString();
                switch (color) {
                    // A null value becomes the empty string first, so null also yields the default
                    // colour.
                    case "":
                        result = Color.Default;
                        break;
                    // The match is exact and case-sensitive, so "accent" falls through to
                    // ColorTypeConverter.
                    case "Accent":
                        result = Color.Accent;
                        break;
                    default:
                        string colorValue = value.ToString();
                        // Any casing of "gray" is rewritten as "Gray" before conversion; other
                        // names pass through unchanged.
                        if (colorValue.ToLower().Equals("gray")) colorValue = "Gray";
                        result = converter.ConvertFrom(colorValue.ToString());
                        break;
                }
            }
            catch (Exception ex) {
                Timber.Log(LogSeverity.Error, "StringToColorConverter.Convert" + ex.Message);
                result = Color.Default;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
