using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Util;
using System;
using System.Linq;
using Android.Runtime;

namespace lordaLix.Droid.Library
{
    /// <summary>
    /// Dialog holding a single NumberPicker that displays a list of strings chosen by index.
    /// </summary>
    public class CustomPickerFragment : DialogFragment
    {
        public EventHandler ItemClicked;
        /// <summary>
        /// Raised inside OnCreateView once the picker exists; this is the point where
        /// SetPickerValues can first take effect.
        /// </summary>
        public EventHandler ViewCreated;
        NumberPicker CustomPicker;
        public static CustomPickerFragment NewInstance(Bundle bundle)
        {
            CustomPickerFragment fragment = new CustomPickerFragment();
            fragment.Arguments = bundle;
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.CustomPickerLayout, container, false);
            // get id of custom view added to the pop Up window
            CustomPicker = view.FindViewById<NumberPicker>(Resource.Id.customPicker);         
            if (ViewCreated != null)
            {
                // invoked subscriber code
                ViewCreated(this, null);
            }
            
            return view;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Dialog dialog = base.OnCreateDialog(savedInstanceState);
            dialog.SetTitle("customPicker");
            return dialog;
        }
        /// <summary>
        /// Does nothing until OnCreateView has run, because CustomPicker is still null before then.
        /// </summary>
        public void SetPickerValues(string[] values)
        {
            if (CustomPicker != null)
            {
                // Index range is 0 to Length - 1; MaxValue is set before SetDisplayedValues so the
                // range matches the array length.
                CustomPicker.MaxValue = values.Length - 1;
                CustomPicker.MinValue = 0;
                CustomPicker.SetDisplayedValues(values);
                // disable the ability to wrap the values around
                // from the first value to the last value
                CustomPicker.WrapSelectorWheel = false;
                // prevent the soft keyboard from poping up
                CustomPicker.DescendantFocusability = DescendantFocusability.BlockDescendants;
                // set to the second value so the user can scroll to the first value
                CustomPicker.Value = 1;
            }
        }


    }
}
