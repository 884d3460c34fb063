/*
 * Holds the fields shared by calendar events and reminders as plain get/set properties with no
 * validation or change notification; EventVM and ReminderVM derive from it and fill these fields
 * in their constructors.
 */
using System;

namespace lordaLix.RT.Native.Utils
{
    public class EventAccessVM
    {
 
        private string _title;
        private string _notes;
        /// <summary>
        /// Priority starts at 0 and RepeatInterval at 1 unless set. The nullable EndDate, Alarm and
        /// Repeat stay null until assigned, while the non-nullable dates default to
        /// DateTime.MinValue.
        /// </summary>
        private int _priority = 0;
        private int _repeatInterval = 1;
        private DateTime _startDate;
        private DateTime? _endDate;
        private DateTime _dueDate;
        private DateTime? _alarm;
        private RecurrenceFrequency? _repeat;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime? EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public DateTime DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; }
        }

        public DateTime? Alarm
        {
            get { return _alarm; }
            set { _alarm = value; }
        }

        public RecurrenceFrequency? Repeat
        {
            get { return _repeat; }
            set { _repeat = value; }
        }

        public int RepeatInterval
        {
            get { return _repeatInterval; }
            set { _repeatInterval = value; }
        }
    }
}
