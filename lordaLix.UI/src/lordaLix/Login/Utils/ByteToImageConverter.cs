/*
 * Turns a byte array from a binding into a Xamarin.Forms ImageSource; one shared Instance serves
 * every binding, and only the forward direction produces a value.
 */
using System;
using System.Globalization;
using System.IO;

using Xamarin.Forms;

namespace lordaLix.Login.Utils {
    public class ByteToImageConverter : IValueConverter {
        public static ByteToImageConverter Instance { get; } = new ByteToImageConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            ImageSource result = null;
            if (value != null) {
                byte[] imageAsBytes = (byte[]) value;
                // The factory wraps the same array in a fresh MemoryStream on each call, so the
                // image can be reloaded.
                result = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
