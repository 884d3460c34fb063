using System;

namespace lordaLix.RT
{
    /// <summary>
    /// One position fix handed out by IGeoTracker. lat and lon stay -1 when no fix was obtained,
    /// which the sync code reports as "GPS / Location Is Not Enabled".
    /// </summary>
    public class Location_VM
    {
        public double lat { get; set; } = -1;
        public double lon { get; set; } = -1;
        public double? accuracy { get; set; }
        public double? altitude { get; set; }
        public double? altitude_accuracy { get; set; }
        public double? speed { get; set; }
        public DateTime time { get; set; }
    }
}
