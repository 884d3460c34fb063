/*
 * Shows a dialog with a single time picker and keeps selectedTime equal to today's date at the
 * picked hour and minute. OnCreateView seeds the value from the picker and the change handler
 * rebuilds it on every change. The Done and Clear buttons raise whatever DateSelected and
 * ClearClicked hold when the view is built.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace lordaLix.Droid.Library
{
    public class CustomTimeFragment : DialogFragment
    {
        /// <summary>
        /// Attached to the Done button in OnCreateView, so it must be assigned before the view is
        /// created.
        /// </summary>
        public EventHandler DateSelected;
        public EventHandler ClearClicked;

        TimePicker timePicker;

        public DateTime selectedTime;
        public static CustomTimeFragment NewInstance(Bundle bundle)
        {
            CustomTimeFragment fragment = new CustomTimeFragment();
            fragment.Arguments = bundle;
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.CustomTimePickerLayout, container, false);

            Button doneButton = (Button)view.FindViewById(Resource.Id.doneButton);
            Button clearButton = (Button)view.FindViewById(Resource.Id.clearButton);
            timePicker = view.FindViewById<TimePicker>(Resource.Id.timePicker);
            // Takes today's date at midnight and adds the picked hours and minutes, so picking
            // 14:05 gives today at 14:05:00.
            selectedTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 00, 00, 00);
            int hours = (int)timePicker.CurrentHour;
            int minutes = (int)timePicker.CurrentMinute;
            selectedTime = selectedTime + new TimeSpan(hours, minutes, 00);
            timePicker.TimeChanged += timePicker_TimeChanged;
            doneButton.Click += DateSelected;
            clearButton.Click += ClearClicked;

            return view;
        }

        private void timePicker_TimeChanged(object sender, TimePicker.TimeChangedEventArgs e)
        {
            // The date is read from the clock again on each change, so a change made after
            // midnight moves selectedTime to the new day.
            selectedTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 00, 00, 00);
            int hours = e.HourOfDay;
            int minutes = e.Minute;
            selectedTime = selectedTime + new TimeSpan(hours, minutes, 00);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // request a window without the title
            Dialog dialog = base.OnCreateDialog(savedInstanceState);
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            return dialog;
        }
    }
}
