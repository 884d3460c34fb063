/*
 * Shows a dialog with no title bar that holds a date picker and Done and Clear buttons, and hands
 * the chosen date back to the host. The host must assign DateSelected and ClearClicked before the
 * view is built. In its handler it calls SetValues and then reads selectedDate.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace lordaLix.Droid.Library
{
    public class CustomDateFragment : DialogFragment
    {
        public EventHandler DateSelected;
        public EventHandler ClearClicked;
        DatePicker datePicker;
        public DateTime selectedDate;

        public static CustomDateFragment NewInstance(Bundle bundle)
        {
            CustomDateFragment fragment = new CustomDateFragment();
            fragment.Arguments = bundle;
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.CustomDatePickerLayout, container, false);
            Button btnResult = view.FindViewById<Button>(Resource.Id.doneButton);
            Button btnClear = view.FindViewById<Button>(Resource.Id.clearButton);

            datePicker = view.FindViewById<DatePicker>(Resource.Id.datePicker);
            datePicker.CalendarViewShown = false;

            // += copies the delegate the field holds right now, so a handler assigned after
            // OnCreateView never reaches the button, and a null field attaches nothing.
            btnResult.Click += DateSelected;
            btnClear.Click += ClearClicked;
            return view;
        }

        public override global::Android.App.Dialog OnCreateDialog(global::Android.OS.Bundle savedInstanceState)
        {
            global::Android.App.Dialog dialog = base.OnCreateDialog(savedInstanceState);
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            return dialog;
        }

        public void SetValues()
        {
            // Needs OnCreateView to have run, because datePicker is only set there; until this is
            // called, selectedDate keeps the default DateTime.
            selectedDate = datePicker.DateTime;
            var x = selectedDate;
        }
    }
}
