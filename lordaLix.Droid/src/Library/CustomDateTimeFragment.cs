/*
 * Shows a dialog with a date picker and a time picker. Only one of the two is visible at a time,
 * and tapping the label of the hidden one swaps them. OnCreateView wires the pickers, labels and
 * buttons and seeds selectedTime from the time picker. The time change handler keeps selectedTime
 * current. selectedDate is read from the date picker only when the time label is tapped or
 * SetValues runs.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace lordaLix.Droid.Library
{
    public class CustomDateTimeFragment : DialogFragment
    {
        /// <summary>
        /// Attached to the Done button inside OnCreateView, so it must be assigned before the view
        /// is created; a handler assigned later is never attached.
        /// </summary>
        public EventHandler DateTimeSelected;
        public EventHandler ClearClicked;

        TimePicker timePicker;
        DatePicker datePicker;
        TextView selectedDateLabel;
        TextView selectedTimeLabel;

        System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// selectedTime holds only a time of day on DateTime's minimum date, so combine it with
        /// selectedDate to get a full value.
        /// </summary>
        public DateTime selectedDate;
        public DateTime selectedTime;
        public static CustomDateTimeFragment NewInstance(Bundle bundle)
        {
            CustomDateTimeFragment fragment = new CustomDateTimeFragment();
            fragment.Arguments = bundle;
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.CustomDateTimePickerLayout, container, false);

            Button doneButton = (Button)view.FindViewById(Resource.Id.doneButton);
            Button clearButton = (Button)view.FindViewById(Resource.Id.clearButton);
            timePicker = view.FindViewById<TimePicker>(Resource.Id.timePicker);
            datePicker = view.FindViewById<DatePicker>(Resource.Id.datePicker);
            selectedDateLabel = view.FindViewById<TextView>(Resource.Id.selectedDate);
            selectedTimeLabel = view.FindViewById<TextView>(Resource.Id.selectedTime);
            timePicker.TimeChanged += timePicker_TimeChanged;
            selectedDateLabel.Click += selectedDate_Click;
            selectedTimeLabel.Click += selectedTime_Click;
            datePicker.CalendarViewShown = false;
            // Adding a TimeSpan to the default DateTime turns a picked 14:30 into 0001-01-01
            // 14:30:00.
            selectedTime = new DateTime();
            int hours = (int)timePicker.CurrentHour;
            int minutes = (int)timePicker.CurrentMinute;
            selectedTime = selectedTime + new TimeSpan(hours, minutes, 00);
            // "HH" is the 24-hour clock, so 14:30 shows as 14:30:00.
            selectedTimeLabel.Text = selectedTime.ToString("HH:mm:ss", ci);
            // Whatever DateTimeSelected and ClearClicked hold at this moment is subscribed; if one
            // is still null, its button gets no handler.
            doneButton.Click += DateTimeSelected;
            clearButton.Click += ClearClicked;

            return view;
        }

        private void timePicker_TimeChanged(object sender, TimePicker.TimeChangedEventArgs e)
        {
            selectedTime = new DateTime();
            int hours = e.HourOfDay;
            int minutes = e.Minute;
            selectedTime = selectedTime + new TimeSpan(hours, minutes, 00);
        }

        /// <summary>
        /// Copies both pickers into the public fields. selectedDate is otherwise set only when the
        /// time label is tapped, so this picks up a date chosen without that tap.
        /// </summary>
        public void SetValues()
        {
            selectedDate = datePicker.DateTime;
            selectedTime = new DateTime();
            int hours = (int)timePicker.CurrentHour;
            int minutes = (int)timePicker.CurrentMinute;
            selectedTime = selectedTime + new TimeSpan(hours, minutes, 00);
        }

        /// <summary>
        /// Swaps to the time picker after capturing the chosen date and showing it on the date
        /// label, e.g. 03/25/16.
        /// </summary>
        private void selectedTime_Click(object sender, EventArgs e)
        {
            selectedDate = datePicker.DateTime;
            datePicker.Visibility = ViewStates.Gone;
            timePicker.Visibility = ViewStates.Visible;
            selectedTimeLabel.Visibility = ViewStates.Gone;
            selectedDateLabel.Text = datePicker.DateTime.ToString("MM/dd/yy", ci);
            selectedDateLabel.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Swaps back to the date picker and refreshes the time label from selectedTime, which the
        /// time change handler keeps current.
        /// </summary>
        private void selectedDate_Click(object sender, EventArgs e)
        {
            timePicker.Visibility = ViewStates.Gone;
            selectedDateLabel.Visibility = ViewStates.Gone;
            selectedTimeLabel.Visibility = ViewStates.Visible;
            datePicker.Visibility = ViewStates.Visible;
            selectedTimeLabel.Text = selectedTime.ToString("HH:mm:ss", ci);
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
