/*
 * Turns the outcome of one native call into the single-line JSON text the page's callback reads.
 * The constructors fix the callback id and status and, optionally, a message or an exception.
 * ToString then builds the object field by field, with the exception taking precedence over the
 * message when Data is chosen. It names the status through StatusName so that alias members report
 * the upper-case name.
 */
using System;
using Newtonsoft.Json.Linq;

namespace lordaLix.RT.Library
{
    /// <summary>
    /// The answer of native code to the web page. ToString gives the JSON object that the page's
    /// anywhere.callbackFromNative(...) receives:
    /// {"CallbackId":"...","Status":1,"StatusName":"OK","Data":...}; Data is the message's JSON
    /// when the message is a JSON object or array, the text otherwise, {"Error":"..."} for an
    /// exception, and null without a message.
    /// </summary>
    public class PluginResult
    {
        public enum Status
        {
            NO_RESULT = 0,
            OK = 1,
            PASS = 2,
            ERROR = 3,
            APP_HANDLED_EX = 4,
            EXEC_EXCEPTION_RAISED = 5,
            INTERNALERROR = 6,
            EventOk = 7,
            EventError = 8,
            MenuItemClick = 9,
            /// <summary>
            /// The aliases share values with the upper-case members, so Status.Ok equals Status.OK
            /// and is sent as 1.
            /// </summary>
            NoResult = NO_RESULT,
            Ok = OK,
            Error = ERROR
        }

        public string CallbackId { get; set; }
        /// <summary>
        /// Only the constructors set status, message and error; CallbackId alone may change
        /// afterwards.
        /// </summary>
        public Status ResultStatus { get; private set; }
        public string Message { get; private set; }
        public Exception Error { get; private set; }

        public PluginResult(string callbackId, Status status)
        {
            CallbackId = callbackId;
            ResultStatus = status;
        }

        public PluginResult(string callbackId, Status status, string message) : this(callbackId, status)
        {
            Message = message;
        }

        public PluginResult(string callbackId, Status status, Exception ex) : this(callbackId, status)
        {
            // Message stays null here, and ToString sends only the exception's Message text.
            Error = ex;
        }

        public override string ToString()
        {
            JObject jResult = new JObject();
            jResult.Add("CallbackId", CallbackId);
            jResult.Add("Status", (int)ResultStatus);
            jResult.Add("StatusName", StatusName(ResultStatus));
            JToken jData = JValue.CreateNull();
            if (Error != null)
            {
                jData = new JObject(new JProperty("Error", Error.Message));
            }
            else if (Message != null)
            {
                string trimmed = Message.Trim();
                // For example a message " [1,2] " trims to "[1,2]" and goes out as a JSON array,
                // while "{not json}" has the braces but fails to parse and goes out as a string.
                if ((trimmed.StartsWith("{") && trimmed.EndsWith("}")) || (trimmed.StartsWith("[") && trimmed.EndsWith("]")))
                {
                    try
                    {
                        jData = JToken.Parse(trimmed);
                    }
                    catch (Exception)
                    {
                        // The fallback keeps the untrimmed message.
                        jData = new JValue(Message);
                    }
                }
                else
                {
                    jData = new JValue(Message);
                }
            }
            jResult.Add("Data", jData);
            return jResult.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// The upper-case name of a status (aliases such as Ok give OK).
        /// </summary>
        private static string StatusName(Status status)
        {
            switch (status)
            {
                case Status.NO_RESULT: return "NO_RESULT";
                case Status.OK: return "OK";
                case Status.PASS: return "PASS";
                case Status.ERROR: return "ERROR";
                case Status.APP_HANDLED_EX: return "APP_HANDLED_EX";
                case Status.EXEC_EXCEPTION_RAISED: return "EXEC_EXCEPTION_RAISED";
                case Status.INTERNALERROR: return "INTERNALERROR";
                case Status.EventOk: return "EventOk";
                case Status.EventError: return "EventError";
                // Any value that no case names, including a number cast to Status outside 0 to 8,
                // is reported as MenuItemClick.
                default: return "MenuItemClick";
            }
        }
    }
}
