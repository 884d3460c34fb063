/*
 * Inserts one fixed event into the Android calendar provider through the content resolver, using
 * the calendar id in the static Calid property. GetDateTimeMS turns calendar fields into epoch
 * milliseconds for the event's start and end.
 */
using Android.Content;
using Android.Provider;
using lordaLix.RT.Native.Utils;
using System;
using App = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSCalendarEvents))]
namespace lordaLix.Droid.Library
{
    public class DSCalendarEvents : Java.Lang.Object, ICalendarEvents
    {
        /// <summary>
        /// Static and defaulting to 0, shared by every instance; it must hold the id of an existing
        /// calendar before AddEvent runs.
        /// </summary>
        public static int Calid
        {
            get;set;
        }
        public DSCalendarEvents()
        {
        }

        public void AddEvent()
        {
            try {

                Android.Net.Uri calendars = CalendarContract.Calendars.ContentUri;

                ContentValues cv = new ContentValues();
                cv.Put("calendar_id", Calid);
                cv.Put("title", "Test Event from M4A");
                cv.Put("description", "This is an event created from Xamarin.Android");
                // Start and end fall one hour apart, 10:00 to 11:00 on the same day.
                cv.Put("dtstart", GetDateTimeMS(2016, 03, 25, 10, 00));
                cv.Put("dtend", GetDateTimeMS(2016, 03, 25, 11, 00));
                cv.Put("eventTimezone", "UTC");
                cv.Put("eventEndTimezone", "UTC");
                App.Context.ContentResolver.Insert(CalendarContract.Events.ContentUri, cv);
            } catch (Exception ex) {
                throw ex;
            }
        }

        private long GetDateTimeMS(int yr, int month, int day, int hr, int min)
        {
            // Starts from the current instant in the device's default time zone and overwrites
            // only the listed fields, so seconds and milliseconds keep their current values.
            // Calendar months count from 0, so month 3 selects April.
            Java.Util.Calendar c = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default);
            c.Set(Java.Util.CalendarField.DayOfMonth, day);
            c.Set(Java.Util.CalendarField.HourOfDay, hr);
            c.Set(Java.Util.CalendarField.Minute, min);
            c.Set(Java.Util.CalendarField.Month, month);
            c.Set(Java.Util.CalendarField.Year, yr);

            return c.TimeInMillis;
        }
    }
}
