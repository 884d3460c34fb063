/*
 * Android renderer for VWDatePicker that shows the date as text in an EditText and edits it
 * through a dialog fragment. OnElementChanged inflates DateLayout, makes it the native control,
 * and applies text colour, icon, background and the current date. Tapping the text opens
 * CustomDateFragment, whose Done and Clear events write DateValue back to the element. That write
 * raises a property change, which OnElementPropertyChanged routes to SetDateValue, so the text
 * follows the element. All background styling goes through a single GradientDrawable that each
 * call reconfigures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Text;
using Android.Views;
using Android.Widget;
using lordaLix.Droid.Library.Renderers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Dialog = Android.App.Dialog;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;

[assembly: ExportRenderer(typeof(VWDatePicker), typeof(VWDatePickerRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    public class VWDatePickerRenderer : ViewRenderer<VWDatePicker, LinearLayout>
    {
        private LinearLayout nativeLayout = new LinearLayout(Xamarin.Essentials.Platform.CurrentActivity);
        /// <summary>
        /// Built from the current activity when the renderer is created; OnElementChanged replaces
        /// it with the EditText found in the inflated layout.
        /// </summary>
        private EditText nativeText = new EditText(Xamarin.Essentials.Platform.CurrentActivity);
        private Android.Widget.Button showPicker = new Android.Widget.Button(Xamarin.Essentials.Platform.CurrentActivity);
        private GradientDrawable gd = new GradientDrawable();
        private CustomDateFragment newFragment;

        protected override void OnElementChanged(ElementChangedEventArgs<VWDatePicker> e)
        {
            var context = Context;
            var linerlayout = (LinearLayout)LayoutInflater.From(Xamarin.Essentials.Platform.CurrentActivity).Inflate(Resource.Layout.DateLayout, null, false);
            // SetNativeControl has to run before the Set* calls below, because SetBackground
            // writes to Control.
            SetNativeControl(linerlayout);

            nativeText = linerlayout.FindViewById<EditText>(Resource.Id.editText);
            nativeText.Click += nativeText_Click;

            VWDatePicker view = Element;
            // The layout and click handler are already attached at this point, so without an
            // element only the styling and the date are skipped.
            if (view == null) return;
            SetTextColor(view);
            SetIcon(view);
            SetBackground(view);
            SetMandatory(view);
            SetDateValue(view);
        }

        private void nativeText_Click(object sender, EventArgs e)
        {
            Activity activity = Context as Activity;
            Android.App.FragmentTransaction ft = activity.FragmentManager.BeginTransaction();
            // Any fragment still registered under the "datePicker" tag is removed in the same
            // transaction, so taps on this control do not stack pickers.
            Android.App.Fragment prev = activity.FragmentManager.FindFragmentByTag("datePicker");
            if (prev != null)
            {
                ft.Remove(prev);
            }
            // Adding the transaction to the back stack lets the Back key undo it and close the
            // picker.
            ft.AddToBackStack(null);
            // A new fragment is made on every tap and kept in newFragment, which DoneClicked and
            // ClearClicked later dismiss.
            newFragment = CustomDateFragment.NewInstance(null);
            newFragment.DateSelected += DoneClicked;
            newFragment.ClearClicked += ClearClicked;
            newFragment.Show(ft, "datePicker");
        }

        private void ClearClicked(object sender, EventArgs e)
        {
            VWDatePicker element = Element;

            if (element != null)
            {
                // Setting null goes through the property-change path, where UpdateDate empties the
                // text.
                element.DateValue = null;

                var context = this.Context;
                newFragment.Dismiss();
            }
        }

        private void DoneClicked(object sender, EventArgs e)
        {
            VWDatePicker element = Element;

            if (element != null)
            {
                // SetValues runs first so the fragment's chosen values are copied into
                // selectedDate before it is read.
                newFragment.SetValues();
                element.DateValue = newFragment.selectedDate;

                var context = this.Context;
                newFragment.Dismiss();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Skips property changes that arrive before the native control exists or after the
            // element is gone.
            if (Element == null || Control == null) return;

            var view = Element;

            if (e.PropertyName == VWDatePicker.TextColorProperty.PropertyName)
                SetTextColor(view);

            if (e.PropertyName == VWDatePicker.IsMandatoryProperty.PropertyName)
                SetMandatory(view);

            if (e.PropertyName == VWDatePicker.IsBorderVisibleProperty.PropertyName)
                SetBorder(view);

            if (e.PropertyName == VWDatePicker.IsIconVisibleProperty.PropertyName)
                SetIcon(view);

            if (e.PropertyName == VWDatePicker.BorderColorProperty.PropertyName)
                SetBorderColor(view);

            if (e.PropertyName == VWDatePicker.DateValueProperty.PropertyName)
                SetDateValue(view);

            // A format change re-renders the same date, so DateValue and DateFormat share one
            // handler.
            if (e.PropertyName == VWDatePicker.DateFormatProperty.PropertyName)
                SetDateValue(view);
        }

        public void SetDateValue(VWDatePicker view)
        {
            if (nativeText == null) return;

            UpdateDate(view);
        }

        private void UpdateDate(VWDatePicker view)
        {
            // The invariant culture keeps month names and separators the same on every device
            // locale; for example, "dd/MM/yyyy" prints a two-digit day, a two-digit month and a
            // four-digit year separated by slashes.
            var culture = CultureInfo.InvariantCulture;

            if (view.DateValue != null)
            {
                var date = view.DateValue ?? DateTime.Now;
                nativeText.SetText(date.ToString(view.DateFormat, culture), TextView.BufferType.Normal);
            }
            else
            {
                // A null DateValue shows an empty field rather than any date.
                nativeText.SetText("", TextView.BufferType.Normal);
            }
        }

        public void SetTextColor(VWDatePicker view)
        {
            if (nativeText == null) return;

            nativeText.SetTextColor(view.TextColor.ToAndroid());
        }

        public void SetMandatory(VWDatePicker view)
        {

        }

        public void SetIcon(VWDatePicker view)
        {
            if (nativeText == null) return;

            if (view.IsIconVisible)
            {
                // Places the calendar drawable in the right-hand slot of the text at its intrinsic
                // size; passing 0 in all four slots removes it.
                nativeText.SetCompoundDrawablesWithIntrinsicBounds(0, 0, Resource.Drawable.calendar, 0);
            }
            else
            {
                nativeText.SetCompoundDrawablesWithIntrinsicBounds(0, 0, 0, 0);
            }
        }

        public void SetBorder(VWDatePicker view)
        {
            SetBackground(view);
        }

        private void SetBorderColor(VWDatePicker view)
        {
            SetBackground(view);
        }

        private void SetBackground(VWDatePicker view)
        {
            // The corner radius is 10 pixels.
            gd.SetCornerRadius(10f);

            if (view.BackgroundColor != Xamarin.Forms.Color.Default)
            {
                gd.SetColor((int)view.BackgroundColor.ToAndroid());
                // The control's own colour is made transparent so that only the rounded drawable
                // paints the background.
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            else
            {
                // When the element has no background colour set, the fill falls back to white.
                gd.SetColor((int)Android.Graphics.Color.White);
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }

            if (!view.IsBorderVisible)
            {
                gd.SetStroke(0, Android.Graphics.Color.White);
            }
            else
            {
                var boderClr = view.BorderColor;
                // A visible border is a 1-pixel stroke in the element's border colour; a hidden
                // border uses width 0.
                gd.SetStroke(1, view.BorderColor.ToAndroid());
            }

            if (!view.IsBorderVisible)
            {
                gd.SetStroke(0, Android.Graphics.Color.White);
            }
            else
            {
                var boderClr = view.BorderColor;
                gd.SetStroke(1, view.BorderColor.ToAndroid());
            }
            // The same gd instance is reused, so each call changes the drawable already on the
            // control before setting it again.
            Control.SetBackgroundDrawable(gd);
        }
    }
}
