using System.Collections.Generic;

namespace lordaLix.RT
{
    /// <summary>
    /// The debug record of one service call: request and response text with their times
    /// (DateTime ticks), by UI and task.
    /// </summary>
    public class Task_Details : VMBase
    {
        public string requestId { get; set; }
        public string ui { get; set; }
        public string task { get; set; }
        public string request { get; set; }
        public string response { get; set; }
        public long requestTime { get; set; }
        public long responseTime { get; set; }
    }

    /// <summary>
    /// A list of debug records, filled by a "multi" query whose control is "TDList".
    /// </summary>
    public class TaskDetailsList : VMBase
    {
        public List<Task_Details> TDList { get; set; } = new List<Task_Details>();

        public override VMBase CreateInstance(string name)
        {
            if (name.ToLower() == "tdlist")
            {
                if (TDList == null)
                {
                    TDList = new List<Task_Details>();
                }
                Task_Details x = new Task_Details();
                TDList.Add(x);
                return x;
            }
            return null;
        }
    }
}
