/*
 * An event view model that adds an alarm frequency to the shared event fields; the titled
 * constructor starts the event now and ends it an hour later.
 */
using System;
namespace lordaLix.RT.Native.Utils
{
    public class EventVM : EventAccessVM
    {
        private AlarmFrequency _alarmFrequency;

        public AlarmFrequency AlarmFrequency
        {
            get { return _alarmFrequency; }
            set { _alarmFrequency = value; }
        }

        public EventVM()
        {
        }

        public EventVM(string title, string notes)
        {
            Title = title;
            Notes = notes;
            StartDate = System.DateTime.Now;
            EndDate = DateTime.Now.AddHours(1);
        }

    }
}
