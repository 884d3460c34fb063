using System;

namespace lordaLix.RT
{
    /// <summary>
    /// The signed-in user's session context (not Android's Context). AppManager holds one
    /// instance; its values go into every service request (context block, Authorization header)
    /// and into the ctxt_* parameters of local queries.
    /// </summary>
    public class Context
    {
        public string User { get; set; }
        public string Role { get; set; }
        public int Ouinstance { get; set; }
        public int Language { get; set; }
        public string Accesstoken { get; set; }
        public string TokenType { get; set; }
        /// <summary>
        /// The business service that ServiceHelper.ExecuteService calls.
        /// </summary>
        public string Servicename { get; set; }
        public string Sessionid { get; set; }
        public string LoginUserType { get; set; }
        public string Assetname { get; set; }
        public string CustomerCode { get; set; }
        public string Deviceinfo { get; set; }
        public string Segment { get; set; }
        public Guid Transactionid { get; set; }
    }

    /// <summary>
    /// Static view of the current user context, so code without the AppManager instance at hand
    /// can set the service name that ServiceHelper.ExecuteService sends to.
    /// </summary>
    public static class UserContext
    {
        public static string Servicename
        {
            get { return AppManager.GetAppManager()?.GetUserContext()?.Servicename; }
            set
            {
                var ctx = AppManager.GetAppManager()?.GetUserContext();
                if (ctx != null)
                {
                    ctx.Servicename = value;
                }
            }
        }
    }
}
