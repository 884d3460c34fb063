using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace lordaLix.RT.Library.Models
{
    /// <summary>
    /// One row of sync_meta_queryref: the task names that belong to a terminal action (confirm,
    /// upload, purge, geolocation, attachment fetch and attachment update).
    /// </summary>
    public class AutoSyncMeta
    {
        public int id { get; set; }
        public string terminal_action { get; set; }
        public string confirmtaskref { get; set; }
        public string uploadtaskref { get; set; }
        public string purgetaskref { get; set; }
        public string geolocationtask { get; set; }
        public string attachment_ref { get; set; }
        public string attachment_upd { get; set; }
        public string upduser { get; set; }
        public string upddate { get; set; }
    }

    /// <summary>
    /// One row of the sync status table: a queued offline transaction or attachment and how far
    /// its upload got (status 0 queued, 1 built, 2 posted, 3 confirmed, -1 rejected).
    /// </summary>
    public class SyncStatus_VM : VMBase
    {
        public string tdlld_guid { get; set; }
        public string terminal_action { get; set; }
        public string component { get; set; }
        public string service { get; set; }
        public string status { get; set; }
        public string request_json { get; set; }
        public string request_time { get; set; }
        public string post_time { get; set; }
        public int? posted_counts { get; set; }
        public string query_string { get; set; }
        public string upduser { get; set; }
        public string UPL_EX { get; set; }
        public string att_fileId { get; set; }
    }

    /// <summary>
    /// The status rows of the attachments a transaction depends on ("Sync_Status" rows).
    /// </summary>
    public class DEP_ATT_VM : VMBase
    {
        public ObservableCollection<SyncStatus_VM> Sync_Status { get; set; } = new ObservableCollection<SyncStatus_VM>();

        public override VMBase CreateInstance(string name)
        {
            if (name.ToLower() == "sync_status")
            {
                SyncStatus_VM x = new SyncStatus_VM();
                Sync_Status.Add(x);
                return x;
            }
            return null;
        }
    }

    /// <summary>
    /// One attachment of an offline transaction. mode "I" uploads it, "D" deletes it on the server.
    /// </summary>
    public class AttachmentData : VMBase
    {
        public string autosync_guid { get; set; }
        public string b64data { get; set; }
        public string file_extn { get; set; }
        public string file_id { get; set; }
        public string file_name { get; set; }
        public string file_ref_id { get; set; }
        public string mode { get; set; }
        public string relpath { get; set; }
    }

    public class AutoAttachment_VM : VMBase
    {
        public ObservableCollection<AttachmentData> ObserveColl_AutoAttachment_VM { get; set; } = new ObservableCollection<AttachmentData>();

        public override VMBase CreateInstance(string name)
        {
            if (name.ToLower() == "observecoll_autoattachment_vm")
            {
                AttachmentData x = new AttachmentData();
                ObserveColl_AutoAttachment_VM.Add(x);
                return x;
            }
            return null;
        }
    }

    /// <summary>
    /// The answer of a transaction's confirm task: the guid its upload gets, and its status.
    /// </summary>
    public class AutoSyncConfirm_VM : VMBase
    {
        public string autosync_guid { get; set; }
        public int autosync_status { get; set; }
    }

    /// <summary>
    /// The sync-confirmation request (GUIDs sent, "GUID_in_list") and reply ("GUID_out_list").
    /// </summary>
    public class SyncConfirm_VM : VMBase
    {
        public string Component { get; set; }
        public string ServiceName { get; set; }
        public string hdr_1 { get; set; }
        public List<ConfirmGUID_VM> GUID_in_list { get; set; } = new List<ConfirmGUID_VM>();
        public List<ConfirmGUID_VM> GUID_out_list { get; set; } = new List<ConfirmGUID_VM>();

        public override VMBase CreateInstance(string name)
        {
            switch (name.ToLower())
            {
                case "guid_in_list":
                    ConfirmGUID_VM x = new ConfirmGUID_VM();
                    GUID_in_list.Add(x);
                    return x;
                case "guid_out_list":
                    ConfirmGUID_VM y = new ConfirmGUID_VM();
                    GUID_out_list.Add(y);
                    return y;
                default:
                    return null;
            }
        }
    }

    public class ConfirmGUID_VM : VMBase
    {
        public string tdlld_guid { get; set; }
        public string Status { get; set; }
        public string terminal_action { get; set; }
    }

    /// <summary>
    /// The actions of a standard task ("ActionCollection").
    /// </summary>
    public class StandardTask_VM : VMBase
    {
        public List<StandardInstance_VM> ActionCollection { get; set; } = new List<StandardInstance_VM>();

        public override VMBase CreateInstance(string name)
        {
            if (name.ToLower() == "actioncollection")
            {
                StandardInstance_VM x = new StandardInstance_VM();
                ActionCollection.Add(x);
                return x;
            }
            return null;
        }
    }

    public class StandardInstance_VM : VMBase
    {
        public string Component { get; set; }
        public string ServiceName { get; set; }
        public string TaskName { get; set; }
    }

    /// <summary>
    /// The files a download service returns ("ai_ml_out").
    /// </summary>
    public class Download_VM : VMBase
    {
        public List<Download_Ml> ai_ml_out { get; set; } = new List<Download_Ml>();
    }

    /// <summary>
    /// One downloaded file: dwnld_type "0" app zip, "1" SQL script, "2" encrypted SQL script;
    /// file_path "relPath/fileId".
    /// </summary>
    public class Download_Ml : VMBase
    {
        public string dwnld_type { get; set; }
        public int seq_no { get; set; }
        public string file_path { get; set; }
    }

    /// <summary>
    /// Base of the managers that call business services for the local-DB flows.
    /// </summary>
    public class ManagerBase
    {
    }
}
