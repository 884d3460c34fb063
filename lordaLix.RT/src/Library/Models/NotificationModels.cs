using System;
using System.Collections.Generic;
using System.Linq;

namespace lordaLix.RT.Library.Models
{
    /// <summary>
    /// Query values for a notification-service request (sort order, read status and filters).
    /// </summary>
    public class RNS_Registration_VM : VMBase
    {
        public Dictionary<string, string> RNS_Reg_Dict { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The notification categories of a server (unify_notifcn.json):
    /// {"acngrps":[{"id":"category","acns":[{"id":"...","lbl":"...","type":"0|1"}]}]}.
    /// </summary>
    public class NotificationDetails_VM
    {
        public List<NotificationActionGroup> acngrps { get; set; } = new List<NotificationActionGroup>();

        /// <summary>
        /// The action group of a category (matched without regard to case); throws when the
        /// category is not known.
        /// </summary>
        public NotificationActionGroup GetAcngrps(string category)
        {
            return acngrps.First(g => string.Equals(g.id, category, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class NotificationActionGroup
    {
        public string id { get; set; }
        public List<NotificationAction> acns { get; set; } = new List<NotificationAction>();
    }

    /// <summary>
    /// One button of a notification: type "0" replies with text, "1" acts directly.
    /// </summary>
    public class NotificationAction
    {
        public string id { get; set; }
        public string lbl { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// The target page of a tapped push message (its key/value data) and its message number.
    /// </summary>
    public class FCM_Msg
    {
        public Dictionary<string, string> data { get; set; }
        public string FCM_MsgNo { get; set; }

        public FCM_Msg()
        {
        }

        public FCM_Msg(Dictionary<string, string> data)
        {
            this.data = data;
        }

        public void clear()
        {
            data = null;
            FCM_MsgNo = null;
        }
    }
}
