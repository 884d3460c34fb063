/*
 * Declares saving task requests and responses keyed by UI and task name, and listing Task_Details
 * for a UI-task pair, for one UI, or for all UIs.
 */
using System.Collections.Generic;

namespace lordaLix.RT
{
    public interface ITaskDetails
    {
        bool InsertTaskRequestData(string sUI, string sTask, string sTaskRequest);

        bool InsertTaskResponseData(string sUI, string sTask, string sTaskResponse);

        List<Task_Details> GetTaskData(string ui, string task);

        List<Task_Details> GetAllUIs();

        List<Task_Details> GetTasks(string sUI);


    }
}
