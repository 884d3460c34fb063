/*
 * Sends an SMS for a web-page request through the platform SMS controller, then reports Ok or
 * Error to the page through the request's callback id. The recipient and text come either from a
 * local database task named in the request's meta, or from JSON in the request's data. The
 * controller is asked whether SMS is possible before anything is read, so an unsupported device
 * fails before the request is looked at.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using lordaLix.RT;
using lordaLix.RT.Library;
using Xamarin.Forms;

namespace lordaLix.UI.AnywherePlugins
{
    public class SMSPlugin : PluginBase
    {
        public async void SendSMS(PluginRequest requestData)
        {
            try
            {
                // CanSendSms is checked first, so on an unsupported device the request is never
                // read.
                if (DependencyService.Get<lordaLix.RT.ISMSController>().CanSendSms())
                {
                    var ObjSms_VM = new Sms_VM();

                    if (requestData != null)
                    {
                        // Meta.Task takes precedence over data; its part after the first '~' names
                        // the local database task that fills the SMS, with SYS_SMS_FETCH as the
                        // fallback.
                        if (requestData.meta != null && !String.IsNullOrEmpty(requestData.meta.Task))
                        {
                            //Get Task Name Details --- = TaskName Property Component.
                            String[] task = requestData.meta.Task.Split('~');
                            var taskname = (task.Length > 1) ? task[1] : AppConstants.SYS_SMS_FETCH;
                            // The Component from meta is passed on with the task name, and the
                            // call is awaited so the message is filled before it is sent.
                            await LocalDBServiceExecutor.ExecuteOnDBAsync(ObjSms_VM, taskname, Component: requestData.meta.Component);
                        }
                        else if (!String.IsNullOrEmpty(requestData.data))
                        {
                            // The data must contain "sms_to" and "sms_body" (matched ignoring
                            // case); with neither meta nor data, an empty message is sent.
                            var jobj = JObject.Parse(requestData.data);

                            // A missing key makes GetValue return null, so ToString throws and the
                            // request ends as an Error result.
                            ObjSms_VM.sms_to = jobj.GetValue("sms_to", StringComparison.OrdinalIgnoreCase).ToString();
                            ObjSms_VM.msg = jobj.GetValue("sms_body", StringComparison.OrdinalIgnoreCase).ToString();
                        }
                        // Ok is dispatched only after this awaited call returns without throwing,
                        // so it means the controller accepted the message.
                        await DependencyService.Get<lordaLix.RT.ISMSController>().SendSMS_Intent(ObjSms_VM);

                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Ok));
                    }
                    else
                        throw new Exception("Failed To Send SMS! MetaData Not Available");
                }
                else
                {
                    // The unsupported case is logged twice: as a warning here, then as an error in
                    // the catch below.
                    AppManager.Timber.Log(LogSeverity.Warn, "SMS Feature Not Supported!");
                    throw new Exception("SMS Feature Not Supported");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[SMSPLugin.SendSMS] Exception ", ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }
    }
}
