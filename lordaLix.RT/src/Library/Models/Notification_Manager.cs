/*
 * Sends a notification action to a remote service, then acknowledges the push message it came
 * from. Execute builds one request token from the view model's segment and dictionary, runs it
 * through ServiceHelper, and copies a success text from the first returned message into the same
 * view model. Errors are rethrown as plain exceptions that carry only the message. The
 * acknowledgement in the finally block runs after success and after failure alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace lordaLix.RT.Library.Models
{
    public class Notification_Manager : ManagerBase
    {
        /// <summary>
        /// Returns the same instance it was given, with Success_Response set only when the first
        /// message code is service_success and carries a non-empty CorrectiveAction.
        /// </summary>
        public static async Task<Notification_VM> Execute(Notification_VM Object_VM_Ref)
        {
            Notification_VM Object_VM = null;
            try
            {

                Object_VM = Object_VM_Ref;
                Dictionary<string, string> PSeg = Object_VM.NotificationDict;
                UIContext uictxt = new UIContext(Object_VM.Cmp, "", "");
                // Writes a static value on UserContext before the request is built.
                UserContext.Servicename = Object_VM.Svc.ToLower();
                using (ServiceHelper SVCHelper = new ServiceHelper())
                {
                    IMessage msg;
                    try
                    {
                        SVCHelper.BeginRequest();
                        // All dictionary entries go into this single token, which is closed by
                        // EndToken before EndRequest.
                        SVCHelper.CreateToken(Object_VM.Segment, 1);
                        int PSEG_POS = 0;
                        foreach (var param in PSeg)
                        {
                            // Every value is sent as a string at positions 0, 1, 2 and so on, in
                            // dictionary enumeration order; an empty dictionary yields a token
                            // with no parameters.
                            SVCHelper.Add(param.Key, param.Value, "string", PSEG_POS++);

                        }
                        SVCHelper.EndToken();
                        SVCHelper.EndRequest();

                    }
                    catch (Exception e)
                    {
                        // Adds a prefix to preparation failures; the outer catch then wraps this
                        // again as a new Exception with the same message.
                        throw new Exception($"Exception In Preparing Request : {e.Message}");
                    }

                    await SVCHelper.ExecuteService(uictxt, 0);
                    msg = AppManager.GetAppManager().GetMessageObject();
                    if (msg.GetNumMessages() > 0)
                    {
                        // Only the first message is inspected, so a different code, or no messages
                        // at all, leaves Success_Response unchanged.
                        if (msg.RenderMessages()[0].Code.Equals("service_success", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!String.IsNullOrEmpty(msg.RenderMessages()[0].CorrectiveAction))
                            {
                                Object_VM.Success_Response = msg.RenderMessages()[0].CorrectiveAction;
                            }
                        }
                       
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    string error = string.Empty;
                    WebResponse response = ((WebException)ex).Response;
                    if (response != null)
                    {
                        // Reads the server's error body, if there is one, so it can be logged.
                        using (var stream = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            error = stream.ReadToEnd();
                        }
                    }

                    if (!string.IsNullOrEmpty(error))
                    {
                        JObject errorMessage = null;
                        try
                        {
                            // Parsing serves only the log: a body that is not JSON is logged at
                            // debug level and errorMessage stays null.
                            errorMessage = JObject.Parse(error);
                        }
                        catch (Exception e)
                        {
                            AppManager.Timber.Log(LogSeverity.DEBUG, $"[NotificationManager.Execute] Exception while parsing webexception.response {e.Message}");
                        }

                        AppManager.Timber?.Log(LogSeverity.ERROR, $"[NotificationManager.Execute] WebException{errorMessage}", ex);
                    }
                    //catch network issues
                    throw new Exception(ex.Message);
                }
                // The original exception type and stack are not kept; callers see only its
                // message.
                throw new Exception(ex.Message);
            }
            finally
            {
                try
                {
                    // With a null argument the outer exception still propagates, and the failure
                    // of this check is only logged.
                    if (!string.IsNullOrEmpty(Object_VM.FCM_MsgNo))
                    {
                        await RNSHelper.Notify_Acknowledge(Object_VM.FCM_MsgNo);
                    }
                }
                catch (Exception e)
                {
                    AppManager.Timber?.Log(LogSeverity.ERROR, $"[NotificationManager.Execute] Exception while calling Notifcation AcK ", e);
                }
            }
            return Object_VM;

        }
    }
}
