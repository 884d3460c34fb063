/*
 * Tests DateTimePicker, whose content is a StackLayout with a DatePicker followed by a TimePicker.
 * The tests check how DateTimeValue and the two pickers keep each other in step, how null blanks
 * them, how an edit flows back through a binding on NullableDateProperty, and how keyboard
 * navigation chooses which picker to focus. The constructor sets Forms up to run without a device.
 */
using System;
using lordaLix.Forms.Library.CustomControls;
using Xamarin.Forms;
using Xunit;

namespace lordaLix.Tests.Forms
{
    public class DateTimePickerTests
    {
        public DateTimePickerTests() { FormsTestPlatform.Init(); }

        /// <summary>
        /// These reach into the layout by child index, with 0 for the date picker and 1 for the
        /// time picker. Every test depends on that order.
        /// </summary>
        static DatePicker DateOf(DateTimePicker p) => (DatePicker)((StackLayout)p.Content).Children[0];
        static TimePicker TimeOf(DateTimePicker p) => (TimePicker)((StackLayout)p.Content).Children[1];

        [Fact]
        public void Value_is_shown_in_both_pickers()
        {
            var picker = new DateTimePicker();

            picker.DateTimeValue = new DateTime(2021, 3, 4, 10, 20, 30);

            Assert.Equal(new DateTime(2021, 3, 4), DateOf(picker).Date);
            Assert.Equal(new TimeSpan(10, 20, 30), TimeOf(picker).Time);
        }

        [Fact]
        public void Null_blanks_the_pickers_and_a_later_value_restores_their_formats()
        {
            var picker = new DateTimePicker();
            DateOf(picker).Format = "dd/MM/yyyy";
            TimeOf(picker).Format = "HH:mm";

            // Null is set twice on purpose. If the second null saved the blank formats over the
            // real ones, the later value would bring back blanks instead of "dd/MM/yyyy" and
            // "HH:mm".
            picker.DateTimeValue = null;
            picker.DateTimeValue = null;
            // Blank pickers show a format of two spaces.
            Assert.Equal("  ", DateOf(picker).Format);
            Assert.Equal("  ", TimeOf(picker).Format);

            picker.DateTimeValue = new DateTime(2021, 3, 4, 10, 20, 0);
            Assert.Equal("dd/MM/yyyy", DateOf(picker).Format);
            Assert.Equal("HH:mm", TimeOf(picker).Format);
        }

        [Fact]
        public void Picking_a_date_keeps_the_time_of_day()
        {
            var picker = new DateTimePicker { DateTimeValue = new DateTime(2021, 3, 4, 10, 20, 30) };

            // Only the date changes: 2022-05-06 is combined with the time 10:20:30 from the
            // earlier value.
            DateOf(picker).Date = new DateTime(2022, 5, 6);

            Assert.Equal(new DateTime(2022, 5, 6, 10, 20, 30), picker.DateTimeValue);
        }

        [Fact]
        public void Picking_a_time_keeps_the_date()
        {
            var picker = new DateTimePicker { DateTimeValue = new DateTime(2021, 3, 4, 10, 20, 30) };

            TimeOf(picker).Time = new TimeSpan(7, 5, 0);

            Assert.Equal(new DateTime(2021, 3, 4, 7, 5, 0), picker.DateTimeValue);
        }

        [Fact]
        public void Picked_value_flows_back_to_a_two_way_binding()
        {
            var model = new Model { When = new DateTime(2021, 3, 4, 10, 20, 30) };
            var picker = new DateTimePicker { BindingContext = model };
            // No binding mode is given, so the edit reaches model.When only if the property's own
            // default mode writes back to the source.
            picker.SetBinding(DateTimePicker.NullableDateProperty, "When");

            DateOf(picker).Date = new DateTime(2022, 5, 6);

            Assert.Equal(new DateTime(2022, 5, 6, 10, 20, 30), model.When);
        }

        [Theory]
        [InlineData(KeyboardNavigationTypes.DATEPICKER, 0)]
        [InlineData(KeyboardNavigationTypes.TIMEPICKER, 1)]
        public void Keyboard_navigator_focuses_the_matching_picker(KeyboardNavigationTypes type, int index)
        {
            var picker = new DateTimePicker();
            // requested[0] holds the date picker's last focus request and requested[1] the time
            // picker's. The picker that does not match index must never have asked for focus.
            var requested = new bool[2];
            DateOf(picker).FocusChangeRequested += (s, e) => requested[0] = e.Focus;
            TimeOf(picker).FocusChangeRequested += (s, e) => requested[1] = e.Focus;

            picker.OnKeyboardNavigatorClicked(type);

            Assert.True(requested[index]);
            Assert.False(requested[1 - index]);
        }

        class Model
        {
            public DateTime? When { get; set; }
        }
    }
}
