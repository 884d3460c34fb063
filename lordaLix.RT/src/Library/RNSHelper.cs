/*
 * Wraps the app's HTTP calls to a remote notification service: registering and unregistering a
 * device token, reading the unread count, fetching a message list, confirming one message and
 * deleting several. Every method except UnRegister first runs the same guard chain: online login,
 * network connectivity, a whitelist check on AppManager.SelectedServer.service_url, and a token
 * refresh when the stored token has expired. Each failed guard throws. The Authorization header is
 * then built from the user context held by AppManager, and the request goes through
 * Utils.HttpHelper.GetJsonResponseAsync. Most methods log and rethrow failures, but
 * GetNotificationCount logs them and returns an empty string.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace lordaLix.RT.Library
{
    /// <summary>
    /// Holds no state of its own. Server, login flag, tokens and logger are read from AppManager at
    /// call time, so each result depends on which server was selected and who was logged in before
    /// the call.
    /// </summary>
    public class RNSHelper
    {
        /// <summary>
        /// Sets the RNS Token
        /// </summary>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static async Task TokenRNS(string Token, string app_id)
        {
            Context TokenContext = null;
            try
            {
                // The guards run in a fixed order because each later check assumes the earlier
                // ones passed. The first guard to fail throws with its own message, which the
                // catch blocks below log and rethrow to the caller.
                if (AppManager.IsOnlineLogin)
                {
                    if (AppManager.NetworkHelper.CheckConnectivity())
                    {
                        if (Utils.WhitelistHelper.IsWhitelistURL(AppManager.SelectedServer.service_url))
                        {
                            // A refresh is attempted only when the token has expired. A false
                            // result aborts with an authentication exception instead of sending a
                            // request with the expired token.
                            if (AppManager.IsTokenExpired())
                            {
                                bool isRefreshed = await AppManager.ActivityHelper.RefreshToken();
                                if (isRefreshed == false)
                                {
                                    throw new Exception("Unable to Authenticate, Please Login again.");
                                }
                            }

                            // The context is read after the refresh step, so TokenType and
                            // Accesstoken reflect any newly issued token. The header value is
                            // TokenType and Accesstoken joined by one space.
                            TokenContext = AppManager.GetAppManager().GetUserContext();

                            // The device token and app id go into the path unchanged, with no
                            // Base64 step as in UnRegister. Example: Token 'abc' and app_id 'x1'
                            // give '{server}/notificationservice/devices/Android/abc/appid/x1'.
                            var URL = AppManager.SelectedServer.service_url + "/notificationservice/devices/Android/" + Token + "/appid/" + app_id;
                            AppManager.Timber.Log("base64_FCMToken url" + URL);

                            HttpWebRequest request = WebRequest.Create(new Uri(URL)) as HttpWebRequest;
                            request.Method = "POST";
                            // A zero ContentLength sends an empty POST body, so the registration
                            // is carried entirely by the path.
                            request.ContentLength = 0;
                            request.Accept = "application/json";
                            request.Headers.Add("Authorization", "" + TokenContext.TokenType + " " + TokenContext.Accesstoken + "");


                            // The response body is not inspected. Returning without an exception
                            // is the only success signal the caller gets.
                            var Response = await Utils.HttpHelper.GetJsonResponseAsync(request);
                            AppManager.Timber.Log(LogSeverity.DEBUG, "RNSHelper : " + Token);
                        }
                        else
                        {
                            throw new Exception("URL loading failed. Not Whitelisted");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.ERROR, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
                else
                {
                    throw new Exception("Relogin the App with network connectivity.");
                }
            }
            catch (WebException webEx)
            {
                // WebException is caught separately so its log entry is tagged differently. Both
                // branches rethrow, so callers still see the failure.
                AppManager.Timber?.Log(LogSeverity.ERROR, "[RNSHelper.TokenRNS] WebException Error starts=", webEx);
                throw webEx;
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[RNSHelper.TokenRNS] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Getting Notification count
        /// </summary>
        /// <returns>Notification Count</returns>
        public static async Task<string> GetNotificationCount()
        {
            Context TokenContext = null;
            // Stays empty unless a non-empty rowcnt is found, and it is also the value returned on
            // every failure.
            string RowCount = string.Empty;

            try
            {
                if (AppManager.IsOnlineLogin)
                {
                    if (AppManager.NetworkHelper.CheckConnectivity())
                    {
                        if (Utils.WhitelistHelper.IsWhitelistURL(AppManager.SelectedServer.service_url))
                        {
                            if (AppManager.IsTokenExpired())
                            {
                                bool isRefreshed = await AppManager.ActivityHelper.RefreshToken();
                                if (isRefreshed == false)
                                {
                                    throw new Exception("Unable to Authenticate, Please Login again.");
                                }

                            }

                            TokenContext = AppManager.GetAppManager().GetUserContext();

                            // The fixed query asks only for the row count of unread messages from
                            // the last seven days, not for the messages themselves.
                            var URL = AppManager.SelectedServer.service_url + "/notificationservice/appid/RNS_APP_ID_PLACEHOLDER/MostRecentFirst/UnRead?messagesForDays=7&showRowCountOnly=1";

                            HttpWebRequest request = WebRequest.Create(new Uri(URL)) as HttpWebRequest;
                            request.Method = "GET";
                            request.ContentLength = 0;
                            request.Accept = "application/json";
                            request.Headers.Add("Authorization", "" + TokenContext.TokenType + " " + TokenContext.Accesstoken + "");

                            string JsonData = await Utils.HttpHelper.GetJsonResponseAsync(request);

                            // JObject.Parse throws on a body that is not a JSON object. That lands
                            // in the catch below, and the method returns an empty string.
                            JObject jsonObject = JObject.Parse(JsonData);

                            // The presence test ignores case, but the read inside the branch uses
                            // an exact-case lookup. A key spelled 'RowCnt' passes the test, the
                            // lookup returns null, and ToString throws, which ends in the catch
                            // with an empty result. A response of {"rowcnt": 5} yields "5".
                            if (jsonObject.GetValue("rowcnt", StringComparison.OrdinalIgnoreCase) != null && !string.IsNullOrEmpty(jsonObject.GetValue("rowcnt", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                RowCount = jsonObject.GetValue("rowcnt").ToString();
                            }
                        }
                        else
                        {
                            throw new Exception("URL loading failed. Not Whitelisted");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.ERROR, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
                else
                {
                    throw new Exception("Relogin the App with network connectivity.");
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, failures here are logged and swallowed. Callers cannot
                // tell an error from a missing count, because both come back as an empty string.
                AppManager.Timber?.Log(LogSeverity.ERROR, "Unify [RNSHelper.GetNotificationCount] Exception ", ex);
            }

            return RowCount;
        }

        /// <summary>
        /// UnRegistering the Token with Device ID
        /// </summary>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static async Task UnRegister(string Token, string appID)
        {
            Context TokenContext = null;

            try
            {
                // Unlike the other methods, this one runs no online, connectivity, whitelist or
                // expiry check. It uses whatever context and server are current, even if the token
                // has expired.
                TokenContext = AppManager.GetAppManager().GetUserContext();
                var FCM_Token = Encoding.UTF8.GetBytes(Token);
                // The token is sent as the Base64 of its UTF-8 bytes; for example, 'abc' becomes
                // 'YWJj'. The app id placed in the URL is the appID argument as passed.
                var base64_FCMToken = Convert.ToBase64String(FCM_Token);

                var AppID = Encoding.UTF8.GetBytes(appID);
                var base64_AppID = Convert.ToBase64String(AppID);

                HttpWebRequest request = WebRequest.Create(new Uri(AppManager.SelectedServer.service_url + "/notificationservice/devices/Android/" + base64_FCMToken + "/appid/" + appID)) as HttpWebRequest;
                request.Method = "DELETE";
                request.Accept = "text/plain";
                request.ContentType = "application/json";
                request.Headers.Add("Authorization", "" + TokenContext.TokenType + " " + TokenContext.Accesstoken + "");
                // ContentLength is set to zero, so the DELETE carries no body even though
                // ContentType names JSON.
                request.ContentLength = 0;
                var response = await Utils.HttpHelper.GetJsonResponseAsync(request);
            }
            catch (WebException webEx)
            {
                // Neither catch logs anything. Exceptions reach the caller with their type kept.
                throw webEx;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the RNS notification list response.
        /// </summary>
        /// <param name="Obj_RNS_Reg_VM"></param>
        /// <returns></returns>
        public static async Task<string> GetRNSResponse(Models.RNS_Registration_VM Obj_RNS_Reg_VM)
        {
            Context TokenContext = null;

            // Holds the raw response body. Every failure path throws, so callers only ever receive
            // this value after a completed request.
            string Response_String = string.Empty;
            try
            {
                if (AppManager.IsOnlineLogin)
                {
                    if (AppManager.NetworkHelper.CheckConnectivity())
                    {
                        if (Utils.WhitelistHelper.IsWhitelistURL(AppManager.SelectedServer.service_url))
                        {
                            if (AppManager.IsTokenExpired())
                            {
                                bool isRefreshed = await AppManager.ActivityHelper.RefreshToken();
                                if (isRefreshed == false)
                                {
                                    throw new Exception("Unable to Authenticate, Please Login again.");
                                }
                            }

                            TokenContext = AppManager.GetAppManager().GetUserContext();

                            // Both path keys are read with the indexer before they are removed, so
                            // the caller must supply messageSortOrder and readStatus. A failed
                            // lookup is logged and rethrown below.
                            string URL = AppManager.SelectedServer.service_url + "/notificationservice/appid/RNS_APP_ID_PLACEHOLDER/" + Obj_RNS_Reg_VM.RNS_Reg_Dict["messageSortOrder"] + "/" + Obj_RNS_Reg_VM.RNS_Reg_Dict["readStatus"];

                            // The query string is built from whatever remains after the two path
                            // keys are removed. The removal changes the caller's own dictionary,
                            // so a second call with the same view model lacks those keys. Example:
                            // {messageSortOrder: MostRecentFirst, readStatus: UnRead,
                            // messagesForDays: 7} gives
                            // '.../MostRecentFirst/UnRead?messagesForDays=7'.
                            string Query_String = string.Empty;

                            //Rest the input to be passed
                            Obj_RNS_Reg_VM.RNS_Reg_Dict.Remove("messageSortOrder");
                            Obj_RNS_Reg_VM.RNS_Reg_Dict.Remove("readStatus");

                            foreach (var item in Obj_RNS_Reg_VM.RNS_Reg_Dict)
                            {
                                // Keys and values are appended as-is, without URL encoding, in the
                                // dictionary's enumeration order, each followed by '&'.
                                Query_String = Query_String + item.Key + "=" + item.Value + "&";
                            }

                            // With no leftover entries, no '?' is appended. Otherwise the single
                            // trailing '&' is trimmed before the query is attached.
                            if (!string.IsNullOrEmpty(Query_String))
                            {
                                Query_String = Query_String.Remove(Query_String.Length - 1); //To Remove the '&'
                                URL = URL + "?" + Query_String; //Append the Query Parameters.
                            }

                            HttpWebRequest request = WebRequest.Create(new Uri(URL)) as HttpWebRequest;
                            request.Method = "GET";
                            request.ContentLength = 0;
                            request.Accept = "application/json";
                            request.Headers.Add("Authorization", "" + TokenContext.TokenType + " " + TokenContext.Accesstoken + "");

                            Response_String = await Utils.HttpHelper.GetJsonResponseAsync(request);
                        }
                        else
                        {
                            throw new Exception("URL loading failed. Not Whitelisted");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.ERROR, "[RNSHelper.GerRNSResponse] Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
                else
                {
                    throw new Exception("Relogin the App with network connectivity.");
                }
            }
            catch (WebException webEx)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[RNSHelper.GetRNSResponse] WebException Error starts=", webEx);
                throw webEx;
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[RNSHelper.GetRNSResponse] Exception ", ex);
                throw ex;
            }

            // Reached only on success, because every failure above has already been rethrown.
            return Response_String;
        }

        /// <summary>
        /// Acknowledgement of Received/Read Notification
        /// </summary>
        public static async Task Notify_Acknowledge(string MessageNo)
        {
            Context TokenContext = null;
            var Response_String = string.Empty;

            try
            {
                if (AppManager.IsOnlineLogin)
                {
                    if (AppManager.NetworkHelper.CheckConnectivity())
                    {
                        if (Utils.WhitelistHelper.IsWhitelistURL(AppManager.SelectedServer.service_url))
                        {
                            if (AppManager.IsTokenExpired())
                            {
                                bool isRefreshed = await AppManager.ActivityHelper.RefreshToken();
                                if (isRefreshed == false)
                                {
                                    throw new Exception("Unable to Authenticate, Please Login again.");
                                }
                            }

                            TokenContext = AppManager.GetAppManager().GetUserContext();

                            // MessageNo goes into the path as given, and the POST with an empty
                            // body targets that message's confirm endpoint.
                            string URL = AppManager.SelectedServer.service_url + "/notificationservice/notifications/Device/appid/RNS_APP_ID_PLACEHOLDER/" + MessageNo + "/confirm";
                            AppManager.Timber.Log(LogSeverity.DEBUG, "[RNSHelper.Notify_Acknowledge] base64_FCMToken url" + URL);

                            HttpWebRequest request = WebRequest.Create(new Uri(URL)) as HttpWebRequest;
                            request.Method = "POST";
                            request.ContentLength = 0;
                            // Accept is text/plain here, as in UnRegister, while the other calls
                            // ask for JSON. The response is still read through
                            // GetJsonResponseAsync and then not used.
                            request.Accept = "text/plain";
                            request.ContentType = "application/json";
                            request.Headers.Add("Authorization", "" + TokenContext.TokenType + " " + TokenContext.Accesstoken + "");

                            var Response = await Utils.HttpHelper.GetJsonResponseAsync(request);
                        }
                        else
                        {
                            throw new Exception("URL loading failed. Not Whitelisted");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.ERROR, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
                else
                {
                    throw new Exception("Relogin the App with network connectivity.");
                }
            }
            catch (WebException webEx)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[RNSHelper.Notify_Acknowlege] WebException Error starts=", webEx);
                throw webEx;
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[RNSHelper.Notify_Acknowlege] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delete the Notifcation by Message No.
        /// </summary>
        /// Request: "{"messageNos":["654dae3ca520e50013af16fd","654dae3ca520e50013af1713","654dae3ca520e50013af1714"]}"
        /// <returns></returns>
        public static async Task<string> Notify_Delete(string Request)
        {
            Context TokenContext = null;

            string Response_String = string.Empty;

            try
            {
                if (AppManager.IsOnlineLogin)
                {
                    if (AppManager.NetworkHelper.CheckConnectivity())
                    {
                        if (Utils.WhitelistHelper.IsWhitelistURL(AppManager.SelectedServer.service_url))
                        {
                            if (AppManager.IsTokenExpired())
                            {
                                bool isRefreshed = await AppManager.ActivityHelper.RefreshToken();
                                if (isRefreshed == false)
                                {
                                    throw new Exception("Unable to Authenticate, Please Login again.");
                                }
                            }

                            TokenContext = AppManager.GetAppManager().GetUserContext();

                            // Here the app id segment comes from AppManager.RNS_APP_ID instead of
                            // being written into the path literal as in the other calls. The
                            // message numbers travel in the body, not in the URL.
                            string URL = AppManager.SelectedServer.service_url + "/notificationservice/appid/" + AppManager.RNS_APP_ID + "/notifications/Device/messageNos";
                            AppManager.Timber.Log(LogSeverity.DEBUG, "[RNSHelper.Notify_Acknowledge] base64_FCMToken url = " + URL);

                            // The JSON request string is encoded to UTF-8 once, so ContentLength
                            // matches the bytes actually written. A string with non-ASCII
                            // characters has more bytes than chars.
                            var data = Encoding.UTF8.GetBytes(Request);
                            AppManager.Timber?.Log(LogSeverity.DEBUG, "[ServiceExecutor.Execute] Request Payload = " + Request);

                            HttpWebRequest request = WebRequest.Create(new Uri(URL)) as HttpWebRequest;
                            request.Method = "DELETE";
                            request.Accept = "application/json";
                            request.ContentType = "application/json";
                            request.Headers.Add("Authorization", "" + TokenContext.TokenType + " " + TokenContext.Accesstoken + "");
                            // ContentLength must be set before GetRequestStream is called, because
                            // HttpWebRequest rejects header changes once writing has begun.
                            request.ContentLength = data.Length;

                            // The body is written synchronously, and the using block closes the
                            // stream before the response is awaited. Closing the stream completes
                            // the upload.
                            using (var requestStream = request.GetRequestStream())
                                requestStream.Write(data, 0, data.Length);

                            Response_String = await Utils.HttpHelper.GetJsonResponseAsync(request);
                        }
                        else
                        {
                            throw new Exception("URL loading failed. Not Whitelisted");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.ERROR, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
                else
                {
                    throw new Exception("Relogin the App with network connectivity.");
                }
            }
            catch (WebException webEx)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[RNSHelper.Notify_Delete] WebException Error starts=", webEx);
                throw webEx;
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[RNSHelper.Notify_Delete] Exception ", ex);
                throw ex;
            }

            // Holds the service's reply to the bulk delete. Any failure has already been rethrown
            // above, so this line runs only after a completed request.
            return Response_String;
        }
    }
}
