/*
 * A reminder view model whose constructors derive StartDate from a reminder choice or an explicit
 * date. Apart from the title-only form, they also set Alarm to that same moment.
 */
using System;
namespace lordaLix.RT.Native.Utils
{
    public class ReminderVM : EventAccessVM
    {
        public ReminderVM()
        {
        }

        public ReminderVM(string title)
        {
            Title = title;
            StartDate = EventUtils.ToDateTime(RemiderFrequency.Default);
        }

        public ReminderVM(string title, string notes)
        {
            Title = title;
            Notes = notes;
            StartDate = EventUtils.ToDateTime(RemiderFrequency.Default);
            Alarm = StartDate;
        }

        public ReminderVM(string title, string notes, RemiderFrequency reminderFreq)
        {
            Title = title;
            Notes = notes;
            StartDate = EventUtils.ToDateTime(reminderFreq);
            Alarm = StartDate;
        }

        public ReminderVM(string title, string notes, DateTime reminderDate)
        {
            Title = title;
            Notes = notes;
            StartDate = reminderDate;
            Alarm = StartDate;
        }

        /// <summary>
        /// The reminder repeats from the computed start until endDate, which also becomes DueDate.
        /// EndDate was assigned on the line before, so .Value does not throw.
        /// </summary>
        public ReminderVM(string title, string notes, RemiderFrequency reminderFreq, RecurrenceFrequency repeat, DateTime endDate)
        {
            Title = title;
            Notes = notes;
            Repeat = repeat;
            StartDate = EventUtils.ToDateTime(reminderFreq);
            Alarm = StartDate;
            EndDate = endDate;
            DueDate = EndDate.Value;
        }
    }
}
