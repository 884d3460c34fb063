/*
 * Defines a Xamarin.Forms date-picker view whose whole state is held in bindable properties: a
 * format pattern, a nullable selected date, text and border colours, flags for mandatory, border
 * and icon, and two strings, Next and Previous. Each CLR property is a thin wrapper that reads or
 * writes its BindableProperty, so XAML, styles and data bindings see every change. The class draws
 * nothing itself and has no logic beyond the constructor, which sets a default size and a
 * transparent background.
 */
using System;

using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class VWDatePicker : View
    {
        /// <summary>
        /// The default pattern uses .NET custom format specifiers: two-digit month, then two-digit
        /// day, then two-digit year, separated by slashes.
        /// </summary>
        public static readonly BindableProperty DateFormatProperty =
           BindableProperty.Create("DateFormat", typeof(string), typeof(VWDatePicker), "MM/dd/yy");

        /// <summary>
        /// No default value is passed, so the date is null until something sets it, and readers of
        /// DateValue must handle the missing case.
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
        /// These sizes are only requests, and a parent layout may still give the view a different
        /// size; the transparent background lets whatever lies behind the view show through.
        /// </summary>
        public VWDatePicker()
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
        /// The getter casts the stored object back to DateTime?, which holds for null because the
        /// property was registered with that nullable type.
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
        /// Next and Previous are plain strings registered without a default, so both read as null
        /// until assigned.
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
