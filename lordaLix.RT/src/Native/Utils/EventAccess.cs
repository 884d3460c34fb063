using System.Threading.Tasks;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Specifies the repeating frequency of the event on calendar.
    /// </summary>
    public enum RecurrenceFrequency
    {
        /// <summary>
        /// Daily
        /// </summary>
        Daily,
        /// <summary>
        /// Monthly
        /// </summary>
        Monthly,
        /// <summary>
        /// Weekly
        /// </summary>
        Weekly,
        /// <summary>
        /// Yearly
        /// </summary>
        Yearly
    }

    /// <summary>
    ///  Specifies the Alarm Frequency of the event on calendar.
    /// </summary>
    public enum AlarmFrequency
    {
        /// <summary>
        /// At Time Of Event
        /// </summary>
        At_Time_Of_Event,
        /// <summary>
        /// A Minute Before
        /// </summary>
        A_Minute_Before,
        /// <summary>
        /// Each member takes the next integer value after A_Minute_Before, so inserting a member
        /// shifts every value that follows it.
        /// </summary>
        Two_Minutes_Before,
        Five_Minutes_Before,
        Ten_Minutes_Before,
        /// <summary>
        /// An Hour Before
        /// </summary>
        An_Hour_Before,
        /// <summary>
        /// Sits between An_Hour_Before and One_Day_Before, so reordering these members changes
        /// their numeric values.
        /// </summary>
        Two_Hour_Before,
        /// <summary>
        /// One Day Before
        /// </summary>
        One_Day_Before,
        /// <summary>
        /// This is the last member, so new members can be appended after it without shifting
        /// existing values.
        /// </summary>
        Two_Day_Before,
    }

    /// <summary>
    /// Specifies the Remider Frequency of the event on calendar.
    /// </summary>
    public enum RemiderFrequency
    {
        /// <summary>
        /// Default is the first member and therefore has the value 0, which is also the value an
        /// uninitialized field of this type holds.
        /// </summary>
        Default,
        /// <summary>
        /// Tomorrow
        /// </summary>
        Tomorrow,
        /// <summary>
        /// Members after Tomorrow follow in declaration order, so their numeric values depend on
        /// that order.
        /// </summary>
        After_One_Week,
        After_One_Month,
    }

    /// <summary>
    /// Interface to belleNo to handle Events like calendar and reminder events.
    /// </summary>
    public interface IEventAccess
    {
        /// <summary>
        /// To register Reminder on belleNo
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<bool> CreateReminder(ReminderVM data);

        /// <summary>
        /// To register Event on belleNo
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<bool> CreateCalendarEvent(EventVM data);
    }
}
