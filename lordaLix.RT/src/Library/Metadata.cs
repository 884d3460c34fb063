namespace lordaLix.RT.Library
{
    /// <summary>
    /// Names the local-DB task a request runs: the component (which app database), the UI
    /// context (activity, ilbo, service) bound as uictxt_* parameters, the task_query_meta task,
    /// and its type (AppConstants.STANDARD_TASK or other). Sent by the page as a request's "meta".
    /// </summary>
    public class Metadata
    {
        public string Component { get; set; }
        public string Activity { get; set; }
        public string Ilbo { get; set; }
        public string Task { get; set; }
        public string Service { get; set; }
        public string Task_Type { get; set; }
    }
}
