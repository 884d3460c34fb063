using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lordaLix.RT.Library.Models
{
    /// <summary>
    /// One local-DB request: the view model to fill or save, the task_query_meta task, the
    /// component whose database it runs on (none for the System database) and the additional
    /// inputs bound as "@key". The caller waits on WaitHandler().Task, which the executor
    /// completes with TaskCompleted or fails with TaskFailed.
    /// </summary>
    public class DBQueueModel
    {
        private VMBase Object_VM;
        private Dictionary<string, object> AdditionalInputs;
        // Continuations run outside the executor, so a waiting caller never runs inside the queue drain.
        private TaskCompletionSource<string> Waiter = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        public string TaskName { get; set; }
        public string Component { get; set; }
        /// <summary>
        /// When false, result columns without an out-mapping pass through under their own names.
        /// </summary>
        public bool throwNoBT { get; set; }

        public DBQueueModel(VMBase Object_VM, string TaskName, string Component = null, Dictionary<string, object> AdditionalInputs = null, bool throwNoBT = true)
        {
            this.Object_VM = Object_VM;
            this.TaskName = TaskName;
            this.Component = Component;
            this.AdditionalInputs = AdditionalInputs;
            this.throwNoBT = throwNoBT;
        }

        public VMBase ExecutionObject()
        {
            return Object_VM;
        }

        public Dictionary<string, object> GetAdditionalInputs()
        {
            return AdditionalInputs;
        }

        public TaskCompletionSource<string> WaitHandler()
        {
            return Waiter;
        }

        public void TaskCompleted(string Result)
        {
            Waiter.TrySetResult(Result);
        }

        public void TaskFailed(Exception e)
        {
            Waiter.TrySetException(e);
        }
    }

    /// <summary>
    /// A JSON request: the request JSON is bound through task_bt_mapping and the reply JSON is
    /// built from the task's queries (LocalDBServiceExecutor).
    /// </summary>
    public class DBQueueJsonModel : DBQueueModel
    {
        private string ObjectJson;

        public Metadata TaskMetadata { get; set; }

        public DBQueueJsonModel(string ObjectJson, Metadata TaskMetadata, Dictionary<string, object> AdditionalInputs = null, bool throwNoBT = true)
            : base(null, TaskMetadata?.Task, TaskMetadata?.Component, AdditionalInputs, throwNoBT)
        {
            this.ObjectJson = ObjectJson;
            this.TaskMetadata = TaskMetadata;
        }

        public string ExecutionJson()
        {
            return ObjectJson;
        }
    }
}
