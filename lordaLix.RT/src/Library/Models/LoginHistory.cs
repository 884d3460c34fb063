using System;

namespace lordaLix.RT.Library.Models
{
    /// <summary>
    /// The last sign-in on a server, kept in the System database so that a later start can sign
    /// in offline: the cached user defaults and menus (JSON replies) and the app folder.
    /// </summary>
    public class LoginHistory : VMBase
    {
        /// <summary>
        /// -1 until a stored row has been read.
        /// </summary>
        public int id { get; set; } = -1;
        public int server_id { get; set; } = -1;
        public string app_root_folder { get; set; }
        public string last_user_defaults { get; set; }
        public string last_bpc { get; set; }
        public string online_bpc { get; set; }
        public DateTime last_login_time { get; set; }
    }
}
