/*
 * Declares a date-and-time picker view for Xamarin.Forms with the same set of bindable properties
 * as the date-only picker, differing only in the default display pattern, which adds a 12-hour
 * time. Every value is stored through a BindableProperty, and each CLR property just wraps
 * GetValue and SetValue, so bindings, styles and XAML can drive the view. Apart from the
 * constructor's default size and transparent background, the class holds no logic and renders
 * nothing on its own.
 */
using System;

using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class VWDateTimePicker : View
    {
        /// <summary>
        /// The default pattern puts the day before the month, uses a two-digit year, then hours on
        /// a 12-hour clock, minutes and the AM/PM designator (tt); with hh, both midnight and noon
        /// display as 12, so tt is what tells them apart.
        /// </summary>
        public static readonly BindableProperty DateFormatProperty =
           BindableProperty.Create("DateFormat", typeof(string), typeof(VWDatePicker), "dd/MM/yy hh:mm tt");

        /// <summary>
        /// Registered without a default, so the value starts as null; code reading DateValue must
        /// allow for no date and time having been chosen.
        /// </summary>
        public static readonly BindableProperty DateValueProperty =
           BindableProperty.Create("DateValue", typeof(DateTime?), typeof(VWDatePicker));

        public static readonly BindableProperty TextColorProperty =
           BindableProperty.Create("TextColor", typeof(Color), typeof(VWDatePicker), Color.Black);

        public static readonly BindableProperty IsMandatoryProperty =
           BindableProperty.Create("IsMandatory", typeof(bool), typeof(VWDatePicker), false);

        public static readonly BindableProperty IsBorderVisibleProperty =
           BindableProperty.Create("IsBorderVisible", typeof(bool), typeof(VWDatePicker), true);

        public static readonly BindableProperty IsIconVisibleProperty =
           BindableProperty.Create("IsIconVisible", typeof(bool), typeof(VWDatePicker), true);

        public static readonly BindableProperty BorderColorProperty =
           BindableProperty.Create("BorderColor", typeof(Color), typeof(VWDatePicker), Color.FromHex("a5a5a5"));

        public static readonly BindableProperty NextProperty =
           BindableProperty.Create("Next", typeof(string), typeof(VWDatePicker));

        public static readonly BindableProperty PreviousProperty =
           BindableProperty.Create("Previous", typeof(string), typeof(VWDatePicker));


        /// <summary>
        /// Height 40 and width 200 are layout requests that a parent may override; the background
        /// is transparent so the view does not paint over what lies behind it.
        /// </summary>
        public VWDateTimePicker()
        {
            this.HeightRequest = 40;
            this.WidthRequest = 200;
            this.BackgroundColor = Color.Transparent;
        }

        public string DateFormat
        {
            set { SetValue(DateFormatProperty, value); }
            get { return (string)GetValue(DateFormatProperty); }
        }

        /// <summary>
        /// Writing through SetValue, not a backing field, is what lets data bindings and
        /// property-changed notifications observe the new value.
        /// </summary>
        public DateTime? DateValue
        {
            set { SetValue(DateValueProperty, value); }
            get { return (DateTime?)GetValue(DateValueProperty); }
        }

        public Color TextColor
        {
            set { SetValue(TextColorProperty, value); }
            get { return (Color)GetValue(TextColorProperty); }
        }

        public bool IsMandatory
        {
            set { SetValue(IsMandatoryProperty, value); }
            get { return (bool)GetValue(IsMandatoryProperty); }
        }

        public bool IsBorderVisible
        {
            set { SetValue(IsBorderVisibleProperty, value); }
            get { return (bool)GetValue(IsBorderVisibleProperty); }
        }

        public bool IsIconVisible
        {
            set { SetValue(IsIconVisibleProperty, value); }
            get { return (bool)GetValue(IsIconVisibleProperty); }
        }

        public Color BorderColor
        {
            set { SetValue(BorderColorProperty, value); }
            get { return (Color)GetValue(BorderColorProperty); }
        }

        /// <summary>
        /// Next and Previous are untyped strings with no default, so each stays null until a caller
        /// or binding assigns it.
        /// </summary>
        public string Next
        {
            set { SetValue(NextProperty, value); }
            get { return (string)GetValue(NextProperty); }
        }

        public string Previous
        {
            set { SetValue(PreviousProperty, value); }
            get { return (string)GetValue(PreviousProperty); }
        }
    }
}
