namespace lordaLix.RT.Library
{
    /// <summary>
    /// One row of task_query_meta: the query_no-th query of a task, its type ("S" select, "VM"
    /// validation, "SM" success message, anything else a write), its instance ("single" or
    /// "multi"), the SQL text and the control (JSON segment or view-model collection) it fills or
    /// reads.
    /// </summary>
    public class QueryMetadata
    {
        public string TaskName { get; set; }
        public int QueryNo { get; set; }
        public string QueryType { get; set; }
        public string Instance { get; set; }
        public string QueryString { get; set; }
        public string Control { get; set; }
    }
}
