using System.Net;

namespace lordaLix.RT
{
    /// <summary>
    /// Holds the cookies of the report session. The report browsers (VWWebPage.LoadReportUrl,
    /// ReportViewerPage) copy them in before they navigate, and the Android download clients send
    /// its ASP.NET_SessionId cookie, so report pages and files load in the same server session.
    /// </summary>
    public static class ReportExecutor
    {
        public static CookieCollection responseCookies = new CookieCollection();

        public static CookieCollection getResponseCookies()
        {
            return responseCookies;
        }
    }
}
