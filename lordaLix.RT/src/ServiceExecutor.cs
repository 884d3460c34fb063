/*
 * Sends the app's HTTP calls to the selected server: a logout that deletes the app session, a JSON
 * POST to a named component service, and a plain GET for server details. Each call reads shared
 * static state on AppManager, such as the selected server, login mode, user context, correlation
 * ID and logger, so login and server selection must already have filled it. Execute checks online
 * login, connectivity, the URL whitelist and token freshness in that order before it builds the
 * request. When debugging is on, it also records the request and response through the task object.
 * LogOut and FetchServerDetails rethrow their failures, while Execute rethrows only WebException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Utils;
using Newtonsoft.Json;

namespace lordaLix.RT
{
    public class ServiceExecutor
    {
        /// <summary>
        /// Ends the server session. When offline, it first runs the logout geolocation system task
        /// if the fetched terminal actions define one, then sends an authenticated DELETE for the
        /// app session. The response body is awaited but discarded, and any failure reaches the
        /// caller.
        /// </summary>
        public static async Task LogOut()
        {
            Context ctx = null;
            AppManager ObjAppManager;
            try
            {
                ObjAppManager = AppManager.GetAppManager();
                if (AppManager.IsOffline)
                {
                    // The dictionary is created empty, so the Count check below is true and the
                    // terminal actions are fetched for the selected server's component on every
                    // offline logout.
                    Dictionary<string, Library.Models.AutoSyncMeta> terminalActions = new Dictionary<string, Library.Models.AutoSyncMeta>();
                    var metadata = new Library.Metadata
                    {
                        Component = AppManager.SelectedServer.component
                    };

                    if (terminalActions.Count == 0)
                    {
                        terminalActions = await Library.AutoSync.AutoSyncHelper.FetchTerminalActions(metadata);
                    }
                    // Both the logout key and a non-empty geolocationtask are needed; a missing
                    // logout entry skips the system task without error.
                    if (terminalActions.ContainsKey(AppConstants.SYS_TASK_LOGOUT) && !string.IsNullOrEmpty(terminalActions[AppConstants.SYS_TASK_LOGOUT].geolocationtask))
                    {
                        AppManager.Timber?.Log(LogSeverity.DEBUG, $"[{nameof(ServiceExecutor)}] GeoInfo_SysTask Logout starts");
                        await Library.AutoSync.AutoSyncHelper.GeoInfo_SysTask(AppConstants.SYS_TASK_LOGOUT, AppManager.SelectedServer.component);
                        AppManager.Timber?.Log(LogSeverity.DEBUG, $"[{nameof(ServiceExecutor)}] GeoInfo_SysTask Logout Ends");
                    }
                }
                // The whitelist is checked against GetServiceURL(), while the DELETE below is
                // built from SelectedServer.service_url.
                if (WhitelistHelper.IsWhitelistURL(ObjAppManager.GetServiceURL()))
                {
                    ctx = ObjAppManager.GetUserContext();

                    var request = WebRequest.Create(new Uri($"{AppManager.SelectedServer.service_url}/vwsecurityapi/me/appsessionid")) as HttpWebRequest;

                    request.Method = "DELETE";
                    // The header value is the context's token type and access token joined by a
                    // single space.
                    request.Headers.Add("Authorization", $"{ctx.TokenType} {ctx.Accesstoken}");
                    request.Headers.Add("X-Correlation-ID", AppManager.GetXCorrelationID());
                    await HttpHelper.GetJsonResponseAsync(request);

                    return;
                }
                // Reached only when the URL check fails, because the whitelisted branch returns
                // first.
                throw new Exception("URL Not Whitelisted");
            }
            catch (WebException e)
            {
                // WebExceptions are logged before they are rethrown; other exceptions are rethrown
                // without logging.
                AppManager.Timber?.Log(LogSeverity.ERROR, $"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.LogOut)}] WebException ", e);
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Posts Request as JSON to {service_url}/vwserviceapi/{Component}/{Service} and returns
        /// the response text. Each guard below throws with a user-facing message. Those messages,
        /// like any other non-web failure, are caught by the general handler, logged with the
        /// correlation ID and not rethrown, so the method returns sResponse as it stood. Only a
        /// WebException from the HTTP exchange reaches the caller.
        /// </summary>
        public static async Task<string> Execute(string Component, string Activity, string Ilbo, string Task, string Service, string Request, int Exec_Mode = 0, bool Debug = false)
        {
            string sResponse = string.Empty;
            Context ctx = null;
            Task_Details objTaskDetails = null;
            AppManager ObjAppManager;

            try
            {
                // A session that logged in offline is refused before any network check, and the
                // user is told to log in again while connected.
                if (AppManager.IsOnlineLogin)
                {
                    if (AppManager.NetworkHelper.CheckConnectivity())
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "[ServiceExecuter.Execute]: Connected to Network");
                        // A null server, an empty service URL and a non-whitelisted URL all end in
                        // the same not-whitelisted error.
                        if (AppManager.SelectedServer != null && !string.IsNullOrEmpty(AppManager.SelectedServer.service_url) && WhitelistHelper.IsWhitelistURL(AppManager.SelectedServer.service_url))
                        {
                            // An expired token gets one refresh attempt; if RefreshToken returns
                            // false, the call fails with a relogin message and no request is sent.
                            if (AppManager.IsTokenExpired())
                            {
                                if (!await AppManager.ActivityHelper.RefreshToken())
                                {
                                    throw new Exception("Unable to Authenticate, Please Login again.");
                                }
                            }

                            ObjAppManager = AppManager.GetAppManager();
                            if (ObjAppManager == null)
                            {
                                throw new Exception("Unable To Get User Context, Please Login Again");
                            }

                            ctx = ObjAppManager.GetUserContext();
                            if (ctx != null)
                            {
                                // The access token is logged only as four asterisks, or as empty
                                // when absent; the other context fields are logged as they are.
                                AppManager.Timber.Log(LogSeverity.DEBUG, string.Format($"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.Execute)}]::" +
                                    " AuthContext.Sessionid: {0}, AuthContext.Accesstoken: {1} , AuthContext.LoginUserType: {2}, AuthContext.Assetname: {3}, AuthContext.CustomerCode: {4} AuthContext.Deviceinfo: {5} AuthContext.Servicename: {6} AuthContext.Segment: {7}",
                                    ctx.Sessionid, string.IsNullOrEmpty(ctx.Accesstoken) ? string.Empty : "****", ctx.LoginUserType, ctx.Assetname, ctx.CustomerCode, ctx.Deviceinfo, ctx.Servicename, ctx.Segment));
                            }
                            AppManager.Timber.Log(LogSeverity.DEBUG, $"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.Execute)}]::" + " Component:" + Component + "Service:" + Service);
                            // For example, Component C1 and Service S1 give
                            // {service_url}/vwserviceapi/C1/S1; the names are inserted as given,
                            // without URL encoding.
                            var url = $"{AppManager.SelectedServer.service_url}" + "/vwserviceapi/" + $"{Component}/{Service}";
                            AppManager.Timber.Log(LogSeverity.DEBUG, "XCorrelationID " + AppManager.GetXCorrelationID());
                            var request = WebRequest.Create(new Uri(url)) as HttpWebRequest;

                            request.Method = "POST";
                            request.Accept = "text/plain";
                            request.ContentType = "application/json";
                            request.Headers.Add("Authorization", $"{ctx.TokenType} {ctx.Accesstoken}");
                            request.Headers.Add("X-Correlation-ID", AppManager.GetXCorrelationID());

                            // ContentLength must be the byte count of the UTF-8 body, not the
                            // string length; a character such as é counts as two bytes.
                            var buffer = Encoding.UTF8.GetBytes(Request);
                            AppManager.Timber?.Log(LogSeverity.DEBUG, $"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.Execute)}] " + "Request Payload=" + Request);
                            request.ContentLength = buffer.Length;
                            // The using block closes the stream after the whole body is written,
                            // before the response is requested below.
                            using (var requestStream = request.GetRequestStream())
                            {
                                requestStream.Write(buffer, 0, buffer.Length);
                            }

                            #region Debug
                            // When debug is on, request and response times are recorded as
                            // DateTime.Now ticks, in units of 100 ns. The request and then the
                            // response are stored through AppManager.GetTaskObject() (task_details).
                            if (ObjAppManager.GetDebugOption())
                            {
                                // A new request ID is generated for each debugged call and copied
                                // into the task details.
                                ObjAppManager.CreateRequestID();
                                objTaskDetails = new Task_Details();
                                objTaskDetails.requestId = ObjAppManager.RequestId;
                                objTaskDetails.requestTime = DateTime.Now.Ticks; //get ticks of DateTime.Now 
                                objTaskDetails.ui = Ilbo;
                                objTaskDetails.task = Service;
                                objTaskDetails.request = Request.ToString();
                                AppManager.GetTaskObject()?.InsertTaskRequestData(objTaskDetails.ui, objTaskDetails.task, objTaskDetails.request);
                            }
                            #endregion
                            sResponse = await HttpHelper.GetJsonResponseAsync(request);
                            #region Debug
                            // objTaskDetails is set only when the request was recorded, so a
                            // response is never stored without its request, even if the debug
                            // option changes between the two checks.
                            if (ObjAppManager.GetDebugOption() && objTaskDetails != null)
                            {
                                objTaskDetails.responseTime = DateTime.Now.Ticks;  //get ticks of DateTime.Now 
                                objTaskDetails.response = sResponse;
                                AppManager.GetTaskObject()?.InsertTaskResponseData(objTaskDetails.ui, objTaskDetails.task, objTaskDetails.response);
                            }
                            #endregion
                        }
                        else
                        {
                            throw new Exception("URL loading failed. Not Whitelisted");
                        }
                    }
                    else
                    {
                        AppManager.Timber?.Log(LogSeverity.ERROR, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
                else
                {
                    throw new Exception("Relogin the App with network connectivity.");
                }
            }
            catch (WebException exx)
            {
                // Logs the correlation ID, then the exception, and rethrows; this is the only
                // failure path that Execute passes on.
                AppManager.Timber?.Log(LogSeverity.ERROR, $"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.Execute)}] WebException Error XCorrelationID = ", AppManager.GetXCorrelationID());
                AppManager.Timber?.Log(LogSeverity.ERROR, $"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.Execute)}] WebException Error starts = ", exx);
                throw exx;
            }
            catch (Exception ex)
            {
                // Non-web failures end here, including the guard exceptions above; they are logged
                // but not rethrown, so the return value is normally still the empty string.
                AppManager.Timber?.Log(LogSeverity.ERROR, $"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.Execute)}] Exception XCorrelationID = ", AppManager.GetXCorrelationID());
                AppManager.Timber?.Log(LogSeverity.ERROR, $"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.Execute)}] Exception ", ex);
            }
            return sResponse;
        }

        /// <summary>
        /// Sends a GET to serverUrl with no authorization header and returns the response text once
        /// connectivity is confirmed. Failures are written to the console and rethrown, including
        /// an invalid URL rejected by the Uri constructor.
        /// </summary>
        public static async Task<string> FetchServerDetails(string serverUrl)
        {
            string sResponse = string.Empty;
            try
            {
                if (AppManager.NetworkHelper.CheckConnectivity())
                {
                    var request = WebRequest.Create(new Uri(serverUrl)) as HttpWebRequest;

                    request.Method = "GET";

                    sResponse = await HttpHelper.GetJsonResponseAsync(request);
                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.ERROR, "Not Connected to Network");
                    throw new Exception("Not Connected to Network");
                }
            }
            catch (WebException wex)
            {
                Console.WriteLine($"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.FetchServerDetails)}] WebEx=" + wex.Message);
                throw wex;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[{nameof(ServiceExecutor)}.{nameof(ServiceExecutor.FetchServerDetails)}] Ex=" + ex.Message);                
                throw ex;
            }
            return sResponse;
        }
    }
}
