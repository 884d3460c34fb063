/*
 * Renders VWFontLabel by copying its Source into Text, then letting AwesomeUtil switch the native
 * view to the icon font when that text is a single glyph code. This happens when an element is
 * attached and again whenever Source changes.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using lordaLix.Forms.Library.CustomControls;

[assembly: Xamarin.Forms.ExportRendererAttribute(typeof(VWFontLabel), typeof(lordaLix.Droid.Library.VWFontLabelRenderer))]
namespace lordaLix.Droid.Library
{
	public class VWFontLabelRenderer : LabelRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
		{
			try
			{
				base.OnElementChanged(e);
				if (e.NewElement != null)
				{
					SetFontText();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void SetFontText()
		{
			try
			{
				if (Element != null)
				{
					var refElement = (VWFontLabel)Element;
					// Text is overwritten with Source, so any Text set directly on the element is
					// replaced.
					refElement.Text = refElement.Source;
					// The typeface is only ever set, never reset, so a label that once showed a
					// glyph keeps the icon font after Source becomes plain text.
					AwesomeUtil.CheckAndSetTypeFace(Control);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				base.OnElementPropertyChanged(sender, e);
				if (e.PropertyName == VWFontLabel.SourceProperty.PropertyName)
				{
					SetFontText();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
