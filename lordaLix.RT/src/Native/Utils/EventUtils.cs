/*
 * Turns a reminder choice into a concrete time measured from the current local clock.
 */
using System;
namespace lordaLix.RT.Native.Utils
{
    public class EventUtils
    {
        public static DateTime ToDateTime(RemiderFrequency freq)
        {
            var ret = DateTime.Now;

            switch(freq)
            {
                case RemiderFrequency.Default:
                    {
                        // Drops minutes and seconds, then adds an hour, giving the next full hour:
                        // 10:37:15 becomes 10:00:00, then 11:00:00. Milliseconds are not removed.
                        ret = ret.Subtract(new TimeSpan(0, ret.Minute, ret.Second));
                        ret = ret.AddHours(1);
                    }
                    break;
                case RemiderFrequency.Tomorrow:
                    {
                        ret = ret.AddDays(1);
                    }
                    break;
                case RemiderFrequency.After_One_Week:
                    {
                        ret = ret.AddDays(7);
                    }
                    break;
                // AddMonths clamps to the last valid day of the month, so the 31st can land on the
                // 30th or earlier. Tomorrow and week keep the current time of day as well.
                case RemiderFrequency.After_One_Month:
                    {
                        ret = ret.AddMonths(1);
                    }
                    break;
            }

            // A value that no case matches returns the current time unchanged.
            return ret;

        }
    }
}
