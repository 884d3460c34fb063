/*
 * Renders ExtEntry as an Android entry without extra font padding, optionally without its border
 * background, and with the system monospace typeface when FontFamily is exactly "monospace".
 * HasBorder changes are handled here, and all other property changes go to the base renderer.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using lordaLix.Forms.Library.CustomControls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtEntry), typeof(lordaLix.Droid.Library.Renderers.ExtEntryRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    public class ExtEntryRenderer : EntryRenderer
    {
        ExtEntry _view = null;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            _view = (ExtEntry)Element;
            if (_view == null) return;

            if (Control != null)
            {
                // Removes the extra space Android reserves above and below text for accents.
                Control.SetIncludeFontPadding(false);
            }

            SetBorder(_view);

            if (_view.FontFamily == "monospace")
            {
                Control.Typeface = Typeface.Monospace;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var view = (ExtEntry)Element;
            if (e.PropertyName == ExtEntry.HasBorderProperty.PropertyName)
            {
                // HasBorder changes are not passed to the base renderer.
                SetBorder(view);
            }
            else
            {
                base.OnElementPropertyChanged(sender, e);
            }
        }

        void SetBorder(ExtEntry view)
        {
            // Nothing happens when HasBorder is true, so setting it back to true leaves the
            // transparent background in place.
            if (!view.HasBorder)
            {
                Control.SetPadding(Control.PaddingLeft, Control.PaddingTop, Control.PaddingRight, Control.PaddingTop);
                // A transparent background replaces the default entry background, which removes
                // the visible border.
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }

}
