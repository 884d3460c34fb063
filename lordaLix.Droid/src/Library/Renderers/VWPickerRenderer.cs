/*
 * Renders the VWPicker control on Android as a single-line picker with custom text color,
 * background, border, placeholder and drop-down arrow. On first attachment OnElementChanged
 * applies text color, background, placeholder, icon and text size; after that
 * OnElementPropertyChanged reapplies only the matching setting when text color, border visibility,
 * border color or placeholder change. Background fill and border both go through one
 * GradientDrawable owned by the renderer, which SetBackground updates in place and assigns as the
 * control's background.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using lordaLix.Forms.Library.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using PorterDuff = Android.Graphics.PorterDuff;

[assembly: Xamarin.Forms.ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.VWPicker), typeof(lordaLix.Droid.Library.Renderers.VWPickerRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    public class VWPickerRenderer : PickerRenderer
    {
        /// <summary>
        /// Reused on every background update, so each change alters this one drawable rather than
        /// creating a new one.
        /// </summary>
        GradientDrawable gd = new GradientDrawable();

        //Element Changed method used to initialize the renderer for VWPicker into native components (android)
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // Setup runs only when there was no previous element; the cast to VWPicker holds
            // because the renderer is exported for that control.
            if (e.OldElement == null)
            {
                var picker = (VWPicker)Element;

                SetTextColor(picker);
                SetBackground(picker);
                SetPlaceholder(picker);
                SetIcon(picker);
                SetTextSize(picker);

                // Keeps the selected text on one line instead of wrapping.
                Control.SetSingleLine(true);
            }
        }

        //Method that keeps track of the property values of the VWPicker, dynamically
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                // Property changes can arrive before Control exists or after the element is
                // detached; both cases return early.
                if (Element == null || Control == null)
                {
                    return;
                }

                var picker = (VWPicker)Element;

                // Icon and text size are applied only at first attachment, so later changes to
                // them are not handled here.
                if (e.PropertyName == VWPicker.TextColorProperty.PropertyName)
                {
                    SetTextColor(picker);
                }

                if (e.PropertyName == VWPicker.IsBorderVisibleProperty.PropertyName)
                {
                    SetBorder(picker);
                }

                if (e.PropertyName == VWPicker.BorderColorProperty.PropertyName)
                {
                    SetBorderColor(picker);
                }

                if (e.PropertyName == VWPicker.PlaceholderProperty.PropertyName)
                {
                    SetPlaceholder(picker);
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public void SetTextSize(VWPicker view)
        {
            if (view == null) { return; }

            // A fixed size of 18, in scaled units for this setter, is used whatever the element's
            // font size, with 2 px left and 3 px top padding.
            Control.TextSize = 18;
            Control.SetPadding(2, 3, 0, 0);//left, top, right, bottom
        }
        //Method that sets the down drop list arrow 
        public void SetIcon(VWPicker view)
        {
            if (view == null) { return; }

            if (view.IsIconVisible)
            {
                //Decide whether icon is black or white
                if (view.IconColor == Xamarin.Forms.Color.Black)
                {
                    var icon = Resource.Drawable.down_arrow_black;
                    Control.SetCompoundDrawablesWithIntrinsicBounds(0, 0, icon, 0);
                }
                else
                {
                    var icon = Resource.Drawable.down_arrow_white;
                    Control.SetCompoundDrawablesWithIntrinsicBounds(0, 0, icon, 0);
                }
            }
            else
            {
                // Zero for every side removes all compound drawables, hiding the arrow.
                Control.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
            }
        }
        //Method that sets Placeholder'
        public void SetPlaceholder(VWPicker view)
        {
            if (Element == null) { return; }

            // The hint color is always gray; only its text comes from Placeholder.
            Control.SetHintTextColor(Android.Graphics.Color.Gray);
            Control.Hint = view.Placeholder;
        }
        //Method that handles background color onto the Control
        public void SetCornerRadius(VWPicker view)
        {
            if (Element == null) { return; }

            SetBackground(view);
        }
        //Method that sets the text color
        public void SetTextColor(VWPicker view)
        {
            if (Element == null) { return; }

            Control.SetTextColor(ColorExtensions.ToAndroid(view.TextColor));
        }

        public void SetBorder(VWPicker view)
        {
            SetBackground(view);
        }
        //Method that sets the border color
        private void SetBorderColor(VWPicker view)
        {
            SetBackground(view);
        }
        //Combines the background and border set methods to assign the VWPicker control the eventual colors
        private void SetBackground(VWPicker view)
        {
            // The radius is reset to 0 on every call, so corners stay square.
            gd.SetCornerRadius(0f);

            // Color.Default means no color was set, so the fill falls back to white.
            if (view.BackgroundColor != Xamarin.Forms.Color.Default)
            {
                gd.SetColor((int)view.BackgroundColor.ToAndroid());
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            else
            {
                gd.SetColor((int)Android.Graphics.Color.White);
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }

            // A stroke width of 0 hides the border; a visible border is 1 px wide in BorderColor.
            if (!view.IsBorderVisible)
            {
                gd.SetStroke(0, Android.Graphics.Color.White);
            }
            else
            {
                gd.SetStroke(1, view.BorderColor.ToAndroid());
            }

            // Assigning the same drawable again applies the updated fill and stroke.
            Control.SetBackgroundDrawable(gd);
        }
    }
}
