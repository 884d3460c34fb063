// Stand-in for Xamarin.Forms.Platform.Android: PlatformEffect (Android effects) and ColorExtensions.
using AColor = Android.Graphics.Color;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public static class ColorExtensions
    {
        /// <summary>The Android colour of a Xamarin.Forms colour (components 0..1 to 0..255).</summary>
        public static AColor ToAndroid(this Color self)
            => new AColor((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));

        public static AColor ToAndroid(this Color self, Color defaultColor) => self.IsDefault ? defaultColor.ToAndroid() : self.ToAndroid();
    }
}
