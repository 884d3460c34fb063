/*
 * Android renderer for VWProgressBar that tints the bar's progress drawable with ProgressColor and
 * draws the bar at double height. Both the tint and the scale are set when the first element
 * attaches, and the tint is reapplied whenever ProgressColor changes.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using lordaLix.Droid.Library.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using lordaLix.Forms.Library.CustomControls;

[assembly: ExportRenderer(typeof(VWProgressBar),
                    typeof(VWProgressBarRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    public class VWProgressBarRenderer : global::Xamarin.Forms.Platform.Android.ProgressBarRenderer
    {
        private GradientDrawable gd = new GradientDrawable();

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ProgressBar> e)
        {
            base.OnElementChanged(e);

            // Runs only when there was no previous element, so a later element change keeps the
            // existing scale and tint until ProgressColor changes.
            if (e.OldElement == null)
            {
                VWProgressBar view = (VWProgressBar)Element;

                SetProgressColor(view);

                // ScaleY of 2 draws the bar twice as tall without changing its layout size.
                Control.ScaleY = 2f;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                if (Element == null || Control == null) return;

                var view = (VWProgressBar)Element;

                if (e.PropertyName == VWProgressBar.ProgressColorProperty.PropertyName)
                    SetProgressColor(view);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void SetProgressColor(VWProgressBar view)
        {
            if (Element == null) return;

            // Multiply mode multiplies the drawable's colours by ProgressColor, so white areas
            // take exactly that colour and darker areas come out darker.
            Control.ProgressDrawable.SetColorFilter(view.ProgressColor.ToAndroid(), PorterDuff.Mode.Multiply);
        }
    }
}
