namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle calendar events.
    /// </summary>
    public interface ICalendarEvents
    {
        /// <summary>
        /// Adds a calendar event.
        /// </summary>
        void AddEvent();
    }
}
