using System.Net;

namespace lordaLix.Droid.Library.Renderers
{
    public class UserInfo
    {
        #region public/private variables
        /// <summary>
        /// Shared for the whole process through this static field.
        /// </summary>
        public static CookieContainer CookieContainer = new CookieContainer();
        #endregion

        //Class that holds the Cookie value
    }
}
