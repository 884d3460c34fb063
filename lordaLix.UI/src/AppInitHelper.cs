/*
 * Sends the app-init standard task for the selected server: a plugin request with an empty JSON
 * body, carrying that server's component and service name, goes to SyncHelper.FetchStandardMeta.
 */
using System;
using System.Threading.Tasks;
using lordaLix.RT.Library;

namespace lordaLix.UI
{
    public class AppInitHelper
    {
        public static async Task Initialize()
        {
            try
            {
                await SyncHelper.FetchStandardMeta(new PluginRequest { data = "{}", meta = { Task = RT.AppConstants.SYS_APP_INIT, Task_Type = RT.AppConstants.STANDARD_TASK, Component = RT.AppManager.SelectedServer.component, Service = RT.AppManager.SelectedServer.service_name, Activity = "", Ilbo = "" } }, RT.AppConstants.SYS_APP_INIT);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
