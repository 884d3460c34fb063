/*
 * Gives each VWButton a fixed height of 53 pixels and a border radius of 3. These values are
 * applied when the element is attached and again after every property change. The Control_
 * handlers pass native touch, drag and click events on to the native control or to the VWButton's
 * touch methods.
 */
using System;
using System.ComponentModel;
using lordaLix.Forms.Library.CustomControls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.VWButton), typeof(lordaLix.Droid.Library.Renderers.VWButtonRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    public class VWButtonRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            if (Element == null || Control == null)
            {
                return;
            }
            if (Element != null)
            {
                SetButtonDefaults();
            }
        }

        /// <summary>
        /// Minimum, maximum and exact height are all set to 53 pixels, so the native button can
        /// neither grow nor shrink. The cast assumes the element is a VWButton.
        /// </summary>
        private void SetButtonDefaults()
        {
            if (Element != null)
            {
                Control.SetMinHeight(53);
                Control.SetMaxHeight(53);
                Control.SetHeight(53);
                ((VWButton)Element).BorderRadius = 3;
            }
        }

        /// <summary>
        /// A touch is turned into a click on the native control, which runs its click listener.
        /// </summary>
        private void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            if (Element is VWButton)
            {
                Control.CallOnClick();
            }
        }
        /// <summary>
        /// A drag cancels any pending long press.
        /// </summary>
        private void Control_Drag(object sender, Android.Views.View.DragEventArgs e)
        {
            if (Element is VWButton)
            {
                Control.CancelLongPress();
            }
        }
        private void Control_Click(object sender, EventArgs e)
        {
            if (Element is VWButton)
            {
                Control.CallOnClick();
            }
        }
        private void Control_TouchCancel(object sender, EventArgs e)
        {
            (Element as VWButton)?.OnTouchCancel();
        }

        private void Control_TouchUpOutside(object sender, EventArgs e)
        {
            (Element as VWButton)?.OnTouchUpOutside();
        }

        private void Control_TouchDown(object sender, EventArgs e)
        {
            (Element as VWButton)?.OnTouchDown();
        }

        private void Control_TouchUpInside(object sender, EventArgs e)
        {
            (Element as VWButton)?.OnTouchUp();
        }

        /// <summary>
        /// Because the defaults are applied again after any property change, a BorderRadius set
        /// from shared code is always replaced by 3.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Element != null)
            {
                SetButtonDefaults();
            }
        }
    }
}
