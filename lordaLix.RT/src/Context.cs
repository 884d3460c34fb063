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
        /// <summary>
        /// The signed-in account's token (AppManager.OAuthAccount, which the sign-in and its refresh
        /// replace); a value set here is used while no account holds one.
        /// </summary>
        public string Accesstoken
        {
            get { return AccountValue(AppConstants.OAUTH_ACCESS_TOKEN_KEY) ?? accesstoken; }
            set { accesstoken = value; }
        }
        public string TokenType
        {
            get { return AccountValue(AppConstants.OAUTH_TOKEN_TYPE_KEY) ?? tokenType; }
            set { tokenType = value; }
        }
        private string accesstoken;
        private string tokenType;

        private static string AccountValue(string key)
        {
            string value = null;
            AppManager.GetAppManager()?.OAuthAccount?.Properties?.TryGetValue(key, out value);
            return string.IsNullOrEmpty(value) ? null : value;
        }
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
