/*
 * Android renderer for VWLabel that applies the element's FontSize to the native text view when
 * the element is first attached and again whenever FontSize changes. Every other property is left
 * to the base LabelRenderer.
 */
using System;
using Android.Text;
using lordaLix.Forms.Library.CustomControls;
using Xamarin.Forms.Platform.Android;
using lordaLix.Droid.Library.Renderers;
using Xamarin.Forms;
using lordaLix.RT;

[assembly: ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.VWLabel), typeof(VWLabelRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    public class VWLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            lordaLix.Forms.Library.CustomControls.VWLabel view = (lordaLix.Forms.Library.CustomControls.VWLabel)Element;

            // Both checks are needed because SetFontSize writes straight to Control.
            if (view != null && Control != null)
            {
                SetFontSize(view);
            }
        }

        protected override void OnElementPropertyChanged(
                object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                if (Element != null)
                {
                    lordaLix.Forms.Library.CustomControls.VWLabel view = (lordaLix.Forms.Library.CustomControls.VWLabel)Element;

                    if (e.PropertyName.Equals(lordaLix.Forms.Library.CustomControls.VWLabel.FontSizeProperty.PropertyName))
                    {
                        SetFontSize(view);
                    }
                }
            }
            catch (Exception)
            {
                // An error while applying a property change is logged and not rethrown, so the
                // updates the base renderer already made stay in effect.
                AppManager.Timber.Log(LogSeverity.Info, "[VWLabelRenderer][OnElementPropertyChanged]: Unable to Apply Custom font");
            }
        }

        private void SetFontSize(VWLabel view)
        {
            // The TextSize setter takes scaled pixels (sp), so FontSize is applied in sp.
            Control.TextSize = (float)view.FontSize;
        }
    }
}
