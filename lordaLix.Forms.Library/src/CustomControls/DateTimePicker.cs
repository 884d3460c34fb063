/*
 * Combines a DatePicker, a TimePicker and a tappable icon inside a bordered frame, and exposes
 * them as a single nullable DateTimeValue bindable property with two-way binding. A change in
 * either picker is merged into DateTimeValue, and each new DateTimeValue is pushed back into both
 * pickers by UpdateDate. A null value blanks both pickers by swapping in a placeholder format
 * while keeping the real formats for later. When a picker gains focus, the control raises the
 * matching toolbar event, and keyboard navigation requests move focus between the two pickers.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    public class DateTimePicker : Frame
    {
        private readonly DatePicker datePicker;
        private readonly TimePicker timePicker;

        private StackLayout stk_Horizontal;
        private Image img_DateTimeIcon;
        

        /// <summary>
        /// Two-way binding, with a change callback that runs UpdateDate, so a value pushed from a
        /// bound source also refreshes the pickers. A set through the DateTimeValue setter runs
        /// UpdateDate once more after this callback.
        /// </summary>
        public static readonly BindableProperty NullableDateProperty =
                BindableProperty.Create<DateTimePicker, DateTime?>(p => p.DateTimeValue, default(DateTime?), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((DateTimePicker)bindable).UpdateDate());

        /// <summary>
        /// These fields hold the pickers' real formats while EMPTYFORMAT is shown for a null value,
        /// so the formats can be put back once a value arrives.
        /// </summary>
        private string _format;
        private string _timeformat;
        /// <summary>
        /// A format made only of two spaces, used so the pickers display no date or time text while
        /// the value is null.
        /// </summary>
        private const string EMPTYFORMAT = "  ";

        public delegate void KeyboardNavigationEventHandler(KeyboardNavigationTypes type);
        public event EventHandler onDPUIToolBarLaunched;
        public event EventHandler onTPUIToolBarLaunched;
        public event KeyboardNavigationEventHandler KeyboardNavigationEvent;

        public DateTimePicker()
        {
            try
            {
                OutlineColor = Color.FromHex("#e1e1e1");
                HasShadow = false;
                Padding = 0;
                HorizontalOptions = LayoutOptions.FillAndExpand;

                // The control handles its own event, so a call to OnKeyboardNavigatorClicked moves
                // focus to the requested picker.
                KeyboardNavigationEvent += DateTimePicker_KeyboardNavigationEvent;

                stk_Horizontal = new StackLayout();
                stk_Horizontal.Orientation = StackOrientation.Horizontal;
                stk_Horizontal.VerticalOptions = LayoutOptions.FillAndExpand;
                stk_Horizontal.HorizontalOptions = LayoutOptions.FillAndExpand;
                stk_Horizontal.WidthRequest = 160;
                stk_Horizontal.Padding = 5;
                stk_Horizontal.Spacing = 2;
                           

                datePicker = new DatePicker();
                // onPicker_Focused compares these ClassId values to tell which picker raised
                // Focused.
                datePicker.ClassId = "DTP_DatePicker";
                datePicker.VerticalOptions = LayoutOptions.FillAndExpand;
                datePicker.HorizontalOptions = LayoutOptions.Fill;
                datePicker.Focused += onPicker_Focused;
                datePicker.WidthRequest = 75;

                timePicker = new TimePicker();
                timePicker.ClassId = "DTP_TimePicker";
                timePicker.VerticalOptions = LayoutOptions.FillAndExpand;
                timePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                timePicker.Focused += onPicker_Focused;

                img_DateTimeIcon = new Image();
                img_DateTimeIcon.Source = "assets/DATEANDTIME.png";
                img_DateTimeIcon.HorizontalOptions = LayoutOptions.End;
                img_DateTimeIcon.Aspect = Aspect.AspectFit;
                img_DateTimeIcon.VerticalOptions = LayoutOptions.FillAndExpand;

                stk_Horizontal.Children.Add(datePicker);
                stk_Horizontal.Children.Add(timePicker);
                stk_Horizontal.Children.Add(img_DateTimeIcon);

                Content = stk_Horizontal;

                TapGestureRecognizer tapped = new TapGestureRecognizer();
                // Tapping the icon focuses the date picker, the same as tapping the date text.
                tapped.Tapped += img_DateTimeIconGesture_Tapped;
                img_DateTimeIcon.GestureRecognizers.Add(tapped);

                datePicker.PropertyChanged += DateOnPropertyChanged;
                timePicker.PropertyChanged += TimeOnPropertyChanged;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        private void DateTimePicker_KeyboardNavigationEvent(KeyboardNavigationTypes type)
        {
            if (type == KeyboardNavigationTypes.TIMEPICKER)
            {
                timePicker.Focus();
            }
            else if (type == KeyboardNavigationTypes.DATEPICKER)
            {
                datePicker.Focus();
            }
        }

        void img_DateTimeIconGesture_Tapped(object sender, EventArgs e)
        {
            if (datePicker != null)
            {
                datePicker.Focus();
            }
        }
                
        /// <summary>
        /// Raises KeyboardNavigationEvent only when it has subscribers; the constructor always adds
        /// one.
        /// </summary>
        public virtual void OnKeyboardNavigatorClicked(KeyboardNavigationTypes type)
        {
            if (KeyboardNavigationEvent != null)
            {
                KeyboardNavigationEvent(type);
            }
        }

        void onPicker_Focused(Object sender, FocusEventArgs args)
        {
            if (((Element)sender).ClassId == "DTP_DatePicker")
            {
                if (onDPUIToolBarLaunched != null)
                {
                    onDPUIToolBarLaunched(this, new EventArgs());
                }
            }
            else if (((Element)sender).ClassId == "DTP_TimePicker")
            {
                if (onTPUIToolBarLaunched != null)
                {
                    onTPUIToolBarLaunched(this, new EventArgs());
                }
            }
        }

        private void TimeOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "Time")
            {
                // The date part comes from datePicker and the time, including seconds, from
                // timePicker, so a new time keeps the date that is already shown.
                this.DateTimeValue = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day, timePicker.Time.Hours, timePicker.Time.Minutes, timePicker.Time.Seconds);
            }
            else if (!DateTimeValue.HasValue && propertyChangedEventArgs.PropertyName == "IsFocused")
            {
                this.DateTimeValue = datePicker.Date.Add(DateTime.Now.TimeOfDay);
            }
        }

        private void DateOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "Date")
            {
                // Keeps the time of day of the current value. For example, a value at 14:30:05
                // moved to a new date stays at 14:30:05. If the value is null, GetValueOrDefault
                // gives midnight, 00:00:00.
                this.DateTimeValue = new DateTime(datePicker.Date.Year, datePicker.Date.Month, datePicker.Date.Day, DateTimeValue.GetValueOrDefault().TimeOfDay.Hours, DateTimeValue.GetValueOrDefault().TimeOfDay.Minutes, DateTimeValue.GetValueOrDefault().TimeOfDay.Seconds);
            }
            else if (!DateTimeValue.HasValue && propertyChangedEventArgs.PropertyName == "IsFocused")
            {
                this.DateTimeValue = datePicker.Date.Add(DateTime.Now.TimeOfDay);
            }
        }

        public DateTime? DateTimeValue
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set
            {
                SetValue(NullableDateProperty, value);
                UpdateDate();
            }
        }

        private void UpdateDate()
        {
            if (DateTimeValue != null)
            {
                // A saved format is restored only if a null value earlier replaced it with the
                // placeholder.
                if (_format != null)
                {
                    datePicker.Format = _format;
                }
                if (_timeformat != null)
                {
                    timePicker.Format = _timeformat;
                }
                datePicker.Date = DateTimeValue.Value;
                timePicker.Time = DateTimeValue.GetValueOrDefault().TimeOfDay;
            }
            else
            {
                // This check stops a second null from saving the placeholder over the real format
                // that was saved before.
                if (datePicker.Format != EMPTYFORMAT)
                {
                    _format = datePicker.Format;
                }
                if (timePicker.Format != EMPTYFORMAT)
                {
                    _timeformat = timePicker.Format;
                }
                datePicker.Format = EMPTYFORMAT;
                timePicker.Format = EMPTYFORMAT;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The property-changed callback refreshes the pickers on each change; this shows a new
            // context's value too.
            UpdateDate();
        }
    }
}
