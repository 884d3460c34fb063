/*
 * A debug page for browsing stored request and response traffic. On first appearance it loads UI
 * names from the local database into the uis picker. Choosing a UI runs a GET_TASK query for that
 * UI and fills the tasks picker. Choosing a task loads that task's request and response and shows
 * them in labels. The page shares state through objTDList (the UI rows), objTDList_Task (the task
 * rows) and the selectedUI and selectedTask indices. Each selection handler wraps its work in
 * PreProcess and PostProcess, which show and dismiss the busy overlay. The log button closes the
 * page and asks the platform to open the log file.
 */
using System;
using System.Threading.Tasks;
using lordaLix.RT;
using Xamarin.Forms;
using lordaLix.Forms.Library.CustomControls;
using System.Collections.Generic;
using lordaLix.RT.Library;

namespace lordaLix.Forms.Library
{
    public partial class DebugPage : PageBase
    {
        private ITaskDetails taskDetails;
        List<Task_Details> uiList;
        List<Task_Details> taskList;
        List<Task_Details> tdList;
        /// <summary>
        /// Holds the UI rows returned by GET_UI. Picker items are added in the same order, so a uis
        /// picker index is also an index into objTDList.TDList.
        /// </summary>
        TaskDetailsList objTDList;
        /// <summary>
        /// Rebuilt on every UI selection. After GET_TASK, its TDList lines up item for item with
        /// the tasks picker entries.
        /// </summary>
        TaskDetailsList objTDList_Task;
        /// <summary>
        /// Picker indices into the two lists. Both are reset to 0 whenever a selection handler
        /// runs.
        /// </summary>
        int selectedUI = 0;
        int selectedTask = 0;
        public DebugPage()
        {
            try
            {
                InitializeComponent();
                uis.SelectedIndexChanged += uis_SelectedIndexChanged;
                tasks.SelectedIndexChanged += tasks_SelectedIndexChanged;
                btnShowLog.Clicked += BtnShowLog_Clicked;
            }
            catch (Exception ex)
            {
                PostProcess(ex);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The null check makes loading happen only on the first appearance. Later appearances
            // keep the pickers as they are.
            if (objTDList == null)
            {
                objTDList = new TaskDetailsList();
                objTDList_Task = new TaskDetailsList();
                taskDetails = AppManager.GetTaskObject();

                uiList = new List<Task_Details>();
                taskList = new List<Task_Details>();
                tdList = new List<Task_Details>();

                // The query fills objTDList in place, and the rows are read back from its TDList.
                // A null TDList leaves the uis picker empty.
                await LocalDBHelper.ExecuteOnDBAsync(objTDList, "GET_UI");
                if (objTDList.TDList != null)
                {
                    for (int i = 0; i < objTDList.TDList.Count; i++)
                    {
                        uis.Items.Add(objTDList.TDList[i].ui);
                    }
                }
                
                // Selecting the first UI raises uis_SelectedIndexChanged, which loads that UI's
                // tasks. On an empty picker the index stays -1, and the handlers skip their
                // lookups.
                uis.SelectedIndex = 0;
                tasks.SelectedIndex = 0;
            }
        }
        private async void BtnShowLog_Clicked(object sender, EventArgs e)
        {
            // Pops the modal before building the request. The platform's activity helper then
            // receives the intent name OPEN_LOG_FILE in a parameter dictionary.
            await Navigation.PopModalAsync();
            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params["IntentName"] = "OPEN_LOG_FILE";
            Xamarin.Forms.DependencyService.Get<IActivityHelper>().StartIntent(Params);
        }
        private void btnClose_Clicked(object sender, EventArgs e)
        {
            // Closes the page without awaiting the pop.
            Navigation.PopModalAsync();
        }

        private async void tasks_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                PreProcess();
                // SelectedIndex is -1 when the picker has nothing selected. In that case no lookup
                // runs, and the overlay is shown and then dismissed.
                int SelectedIndex = (sender as Picker).SelectedIndex;
                selectedTask = 0;
                if (SelectedIndex >= 0)
                {
                    selectedTask = SelectedIndex;
                    // Looks up details using the UI name at selectedUI and the task name at
                    // selectedTask.
                    await showTaskDetails(objTDList.TDList[selectedUI].ui, objTDList_Task.TDList[selectedTask].task);
                }
                PostProcess();
            }
            catch (Exception ex)
            {
                PostProcess(ex);
            }
        }

        private async  void uis_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                 int SelectedIndex = (sender as Picker).SelectedIndex;
                PreProcess();
                // Clears the old UI's tasks before loading the new UI's tasks, so entries never
                // mix.
                taskList.Clear();
                tasks.Items.Clear();
                selectedUI = 0;
                selectedTask = 0;
                if (SelectedIndex >= 0)
                {
                    selectedUI = SelectedIndex;
                    await setTasks(objTDList.TDList[SelectedIndex].ui);
                }
                PostProcess();
            }
            catch (Exception ex)
            {
                PostProcess(ex);
            }
        }

        /// <summary>
        /// Appends each UI name from taskDetails.GetAllUIs() to the uis picker without clearing it
        /// first. A null list adds nothing.
        /// </summary>
        private void setUIs()
        {
            try
            {
                uiList = taskDetails.GetAllUIs();

                if (uiList != null)
                {
                    for (int i = 0; i < uiList.Count; i++)
                    {
                        uis.Items.Add(uiList[i].ui);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task setTasks(string ui)
        {
            try
            {
                // The list starts with a single row carrying only the ui name as the query key.
                // After GET_TASK, the same TDList is read as the task rows.
                objTDList_Task.TDList = new List<Task_Details>();
                Task_Details objT = new Task_Details();
                objT.ui = ui;
                objTDList_Task.TDList.Add(objT);
                await LocalDBHelper.ExecuteOnDBAsync(objTDList_Task, "GET_TASK");

                if (taskList != null)
                {
                    for (int i = 0; i < objTDList_Task.TDList.Count; i++)
                    {
                        tasks.Items.Add(objTDList_Task.TDList[i].task);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private async Task showTaskDetails(string ui, string task)
        {
            try
            {
                // One object serves as both the query key (ui and task) and the result holder.
                // GET_REQ_DATA and GET_RES_DATA run on it in turn, and its request and response
                // fields are read afterwards.
                Task_Details ObjTask = new Task_Details();
                ObjTask.ui = ui;
                ObjTask.task = task;
                await LocalDBHelper.ExecuteOnDBAsync(ObjTask, "GET_REQ_DATA");
               await  LocalDBHelper.ExecuteOnDBAsync(ObjTask, "GET_RES_DATA");

                if (ObjTask != null)
                {
                    RequestId.Text = ObjTask.requestId;
                    // Times are stored as ticks. A stored value of 0 shows as "01/01/0001
                    // 00:00:00.000".
                    RequestTimeLabel.Text = "Request Time: " + new DateTime(ObjTask.requestTime).ToString("MM/dd/yyyy HH:mm:ss.fff");
                    RecentRequest.Text = ObjTask.request;
                    ResponseTimeLabel.Text = "Response Time: " + new DateTime(ObjTask.responseTime).ToString("MM/dd/yyyy HH:mm:ss.fff");

                    // A null or empty response shows "No Response" instead of a blank label.
                    if (!string.IsNullOrEmpty(ObjTask.response))
                    {
                        Response.Text = ObjTask.response;
                    }
                    else
                    {
                        Response.Text = "No Response";
                    }
                }else
                {
                    RequestId.Text = "";
                    RecentRequest.Text = "No Data";
                    Response.Text = "No Data";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
