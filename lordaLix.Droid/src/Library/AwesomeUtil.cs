/*
 * Switches a TextView to the bundled icon font when its text is a single glyph code; the font is
 * loaded once, on first use of the class.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace lordaLix.Droid.Library
{
	internal static class AwesomeUtil
	{
		static Typeface font = Typeface.CreateFromAsset(Xamarin.Essentials.Platform.CurrentActivity.ApplicationContext.Assets, "lordalix_Icon.ttf");

		public static void CheckAndSetTypeFace(TextView view)
		{
			try
			{
				if (view.Text.Length == 0)
					return;

				string text = view.Text;

				if (text.Length > 1 || text[0] < 0xe600)
					return;

				view.Typeface = font;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
