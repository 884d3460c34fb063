/*
 * Renders the shared date-time picker on Android as an inflated linear layout holding an EditText.
 * Tapping the text opens a dialog fragment, and that dialog's done and clear events write back
 * into the element's DateValue. OnElementChanged wires up the control and applies text colour,
 * icon, background and date once. OnElementPropertyChanged then reapplies only the part whose
 * bindable property changed. A DateValue written from the dialog comes back through the
 * property-change path to SetDateValue, which refreshes the visible text.
 */
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using lordaLix.Forms.Library.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.VWDateTimePicker), typeof(lordaLix.Droid.Library.VWDateTimePickerRenderer))]
namespace lordaLix.Droid.Library
{ 
    public class VWDateTimePickerRenderer : ViewRenderer<VWDateTimePicker, LinearLayout> 
    { 
        /// <summary>
        /// These field initialisers run at construction against the current activity; nativeText is
        /// replaced by the inflated EditText in OnElementChanged.
        /// </summary>
        LinearLayout nativeLayout = new LinearLayout(Xamarin.Essentials.Platform.CurrentActivity);
        EditText nativeText = new EditText(Xamarin.Essentials.Platform.CurrentActivity);
        Android.Widget.Button showPicker = new Android.Widget.Button(Xamarin.Essentials.Platform.CurrentActivity);
        /// <summary>
        /// One drawable instance is reused by every SetBackground call, so each call changes the
        /// same object.
        /// </summary>
        GradientDrawable gd = new GradientDrawable();
        /// <summary>
        /// Holds the dialog shown most recently; the done and clear handlers read from it and
        /// dismiss it.
        /// </summary>
        private CustomDateTimeFragment newFragment; 
        /// <summary>
        /// OnElementChanged runs on every element change, including detach, and this body returns
        /// early when e.NewElement is null, so it only inflates a layout and reads Element for a new element.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<VWDateTimePicker> e) 
        { 
            if (e.NewElement == null)
                return;

            LayoutInflater inflater = LayoutInflater.From(Xamarin.Essentials.Platform.CurrentActivity); 
            LinearLayout parent = (LinearLayout)inflater.Inflate(Resource.Layout.DateLayout, null, false);             
             
            // SetNativeControl must run before the Set* calls below, because SetBackground draws
            // onto Control.
            SetNativeControl(parent);
            // The Set* methods and the click handler all work on this inflated EditText, not the
            // one created in the field initialiser.
            nativeText = parent.FindViewById<EditText>(Resource.Id.editText);
            nativeText.Click += nativeText_Click;
             
            VWDateTimePicker view = Element; 
            SetTextColor(view); 
            SetIcon(view); 
            SetBackground(view);
            SetMandatory(view);
            SetDateValue(view);
        }

        void nativeText_Click(object sender, EventArgs e)
        {
            Activity activity = Context as Activity;
            FragmentTransaction fragmentTx = activity.FragmentManager.BeginTransaction();
            // Any earlier fragment under the "datePicker" tag is removed in the same transaction,
            // so only one dialog is shown under that tag.
            Fragment prev = activity.FragmentManager.FindFragmentByTag("datePicker");
            if (prev != null)
            {
                fragmentTx.Remove(prev);  
            }
            fragmentTx.AddToBackStack(null); 
            // A new dialog is made on every tap, and the handlers are attached to that instance
            // only.
            newFragment = CustomDateTimeFragment.NewInstance(null);
            newFragment.DateTimeSelected += DoneClicked;
            newFragment.ClearClicked += ClearClicked;
            newFragment.Show(fragmentTx, "datePicker"); 
        }

        private void ClearClicked(object sender, EventArgs e)
        {
            var view = Element;
            if (view == null)
                return;

            // Setting null raises a DateValue change, which reaches UpdateDate through
            // OnElementPropertyChanged and blanks the text.
            view.DateValue = null;

            var context = Context;
            newFragment.Dismiss(); 
        }

        private void DoneClicked(object sender, EventArgs e)
        {
            var view = Element;
            if (view == null)
                return;

            // SetValues is called before selectedDate and selectedTime are read. Only hour and
            // minute go into the span, so seconds are zero. Example: a selected time of 14:30 adds
            // 14 hours 30 minutes to selectedDate.
            newFragment.SetValues(); 
            DateTime dt = newFragment.selectedDate;
            TimeSpan ts = new TimeSpan(newFragment.selectedTime.Hour,newFragment.selectedTime.Minute,0);
                    dt += ts;
            view.DateValue = dt;

            var context = Context;
            newFragment.Dismiss();  
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) 
        { 
            base.OnElementPropertyChanged(sender, e); 

            // Property changes can arrive when no element or native control is attached; in that
            // case nothing is updated.
            if (Element == null || Control == null) 
                return;

            var view = Element; 

            if (e.PropertyName == VWDateTimePicker.TextColorProperty.PropertyName) 
                SetTextColor(view); 

            if (e.PropertyName == VWDateTimePicker.IsMandatoryProperty.PropertyName)
                SetMandatory(view);

            if (e.PropertyName == VWDateTimePicker.IsBorderVisibleProperty.PropertyName) 
                SetBorder(view);

            if (e.PropertyName == VWDateTimePicker.IsIconVisibleProperty.PropertyName)
                SetIcon(view);

            if (e.PropertyName == VWDateTimePicker.BorderColorProperty.PropertyName) 
                SetBorderColor(view);

            if (e.PropertyName == VWDateTimePicker.DateValueProperty.PropertyName) 
                SetDateValue(view);

            // A change whose name matches VWDatePicker.DateFormatProperty also re-renders the
            // text, so the date is shown again in the new format.
            if (e.PropertyName == VWDatePicker.DateFormatProperty.PropertyName)
                SetDateValue(view);
        } 

        public void SetDateValue(VWDateTimePicker view) 
        {  
            if (nativeText == null)
                return;      
              
            UpdateDate(view); 
        }

        void UpdateDate(VWDateTimePicker view)
        {
            // With the invariant culture, a "/" in DateFormat always prints as "/" and month names
            // stay in English, whatever the device locale.
            var info = System.Globalization.CultureInfo.InvariantCulture;
            if (view.DateValue.HasValue)
            {  
                DateTime dt = view.DateValue.HasValue ? (DateTime)view.DateValue : System.DateTime.Now; 
                nativeText.SetText(dt.ToString(view.DateFormat, info), TextView.BufferType.Normal);                   
            }  
            else
            {
                // When there is no value, the text is set to empty, so the field appears blank.
                nativeText.SetText("", TextView.BufferType.Normal);  
            }
        }

        public void SetTextColor(VWDateTimePicker view) 
        { 
           if (nativeText == null)
                return;

           nativeText.SetTextColor(view.TextColor.ToAndroid());   
        } 

        public void SetMandatory(VWDateTimePicker view)
        {
        }

        public void SetIcon(VWDateTimePicker view) 
        { 
            if (nativeText == null)
                return;
            // The calendar drawable goes in the right-hand slot; passing 0 for every slot removes
            // all compound drawables.
            if (view.IsIconVisible)
            {
                int resID = Resource.Drawable.calendar;
                nativeText.SetCompoundDrawablesWithIntrinsicBounds(0, 0, resID, 0);
            } 
            else
            {
                nativeText.SetCompoundDrawablesWithIntrinsicBounds(0, 0,0, 0);
            }
        }  

        public void SetBorder(VWDateTimePicker view) 
        { 
           SetBackground(view); 
        }  

         void SetBorderColor(VWDateTimePicker view) 
        { 
            SetBackground(view);
        }

        private void SetBackground(VWDateTimePicker view)
        {
            // The corner radius is in pixels. The fill uses the element's background colour, or
            // white when the colour is Default, and the control's own colour is set to transparent
            // so only this drawable shows.
            gd.SetCornerRadius(10.0f);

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

            // A stroke width of 0 hides the border; when the border is visible it is drawn 1 pixel
            // wide in BorderColor.
            if (!view.IsBorderVisible)
                gd.SetStroke(0, Android.Graphics.Color.White);
            else
            {
                var color = view.BorderColor;
                gd.SetStroke(1, view.BorderColor.ToAndroid());
            }

            if (!view.IsBorderVisible)
                gd.SetStroke(0, Android.Graphics.Color.White);
            else
            {
                var color = view.BorderColor;
                gd.SetStroke(1, view.BorderColor.ToAndroid());
            }
            
            // The drawable replaces the control's background, so the fill and stroke set above
            // take effect here.
            Control.SetBackgroundDrawable(gd);
        }
    } 
} 
