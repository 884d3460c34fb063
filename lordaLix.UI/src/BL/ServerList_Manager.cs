using System;
using System.Threading.Tasks;
using lordaLix.Forms.Library;
using lordaLix.RT;
using lordaLix.RT.Library;

namespace lordaLix.UI.BL
{
    /// <summary>
    /// Loads the saved servers from the System database into a ServerList_VM.
    /// </summary>
    public static class ServerList_Manager
    {
        /// <summary>
        /// The list is emptied first, because ServerList_VM.CreateInstance appends one entry per
        /// row the task returns; a reload therefore never doubles the rows.
        /// </summary>
        public static async Task FetServerList(ServerList_VM Object_VM)
        {
            try
            {
                Object_VM.ServerList.Clear();
                await LocalDBHelper.ExecuteOnDBAsync(Object_VM, "FET_SERVER_LIST");
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[ServerList_Manager.FetServerList] Exception ", ex);
            }
        }
    }
}
