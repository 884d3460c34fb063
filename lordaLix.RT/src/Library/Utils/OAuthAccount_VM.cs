using System.Collections.Generic;

namespace lordaLix.RT.Library.Utils
{
    /// <summary>
    /// The signed-in OAuth account: user name, the token properties of the sign-in (keys
    /// AppConstants.OAUTH_*) and the expiry as local DateTime ticks (AppManager.IsTokenExpired).
    /// </summary>
    public class OAuthAccount_VM
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public double ExpiryTime { get; set; }

        public OAuthAccount_VM(string userName, Dictionary<string, string> properties)
        {
            Username = userName;
            Properties = properties ?? new Dictionary<string, string>();
        }
    }
}
