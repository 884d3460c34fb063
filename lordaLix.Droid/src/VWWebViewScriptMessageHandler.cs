/*
 * Exposes native methods to page JavaScript and passes the calls to whoever subscribes to
 * MessageReceived. postMessage forwards its argument string unchanged on the main thread. exec
 * handles two actions directly; for any other action it reshapes the call into
 * service/action/callbackId/arguments and raises MessageReceived on a worker thread. It then
 * blocks until the static ResultTask receives a result and returns that result to the script. The
 * object is also an IValueCallback that logs the values it receives.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using Xamarin.Forms;
using Java.Interop;
using Android.Runtime;
using System.Text.RegularExpressions;
using Debug = System.Diagnostics.Debug;
using lordaLix.Droid.Library.Renderers;

namespace lordaLix.Droid
{
    public class VWWebViewScriptMessageHandler : Java.Lang.Object, IValueCallback
    {
        #region "Events"
        public delegate void ReceiveMessage(object sender, EventArgs evntargs, string message);
        public event ReceiveMessage MessageReceived;
        #endregion

        #region "Variables"
        private Context context;
        private VWWebKitViewRenderer VWWebKitRenderer;
        /// <summary>
        /// Each exec call replaces this with a new instance, so a subscriber must call SetResult on
        /// the instance that is current when its message arrives.
        /// </summary>
        public static TaskCompletionSource<string> ResultTask;
        #endregion

        #region "Constructor"
        public VWWebViewScriptMessageHandler(Context context, VWWebKitViewRenderer VWWebKitRenderer)
        {
            this.context = context;
            this.VWWebKitRenderer = VWWebKitRenderer;
        }
        #endregion

        /// <summary>
        /// Logs non-null values passed back to this callback and ignores null.
        /// </summary>
        public void OnReceiveValue(Java.Lang.Object result)
        {
            if (result != null)
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "Result : " + result?.ToString());
            }
        }

        #region "JsToNativeBridgeMode"
        [Export]
        [JavascriptInterface]
        public void postMessage(string arguments)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessageReceived(this, null, arguments);
                });
            }
            catch (Exception ex)
            {
                try
                {
                    lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Warn, "[VWWebViewScriptMessageHandler.postMessage] Exception : ", ex);
                }
                catch (Exception ex2)
                {
                }
            }
        }

        [Export]
        [JavascriptInterface]
        public string exec(int bridgeSecret, string service, string action, string callbackId, string arguments)
        {
            string newFormat;
            string ResultString = "";

            try
            {
                // A null action throws here, and exec then returns an empty string.
                if (action.Equals("messageChannel", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                else if (action.Equals("show", StringComparison.OrdinalIgnoreCase))
                {
                    // We request logon when the WebView appears. We can safely ignore this callback.
                    string testStringResult = "19 S01 " + callbackId + " s";
                    lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, testStringResult);

                    // The fixed reply embeds the callback id; callbackId "cb3" gives "19 S01 cb3
                    // s".
                    return testStringResult;
                }
                #region "Convert Arguments"
                // A null argument string gets this fixed text back, and no message is sent to
                // subscribers.
                if (arguments == null)
                    return "@Null arguments.";

                string Value = arguments;

                // Empty or whitespace-only arguments skip the cleanup and are passed on as they
                // are.
                if (!(string.IsNullOrEmpty(Value) || string.IsNullOrWhiteSpace(Value)))
                {
                    Value = RemoveFormating(Value);
                    // Merges adjacent arrays. After RemoveFormating, [\"a\"],[\"b\"] becomes
                    // [a],[b], and this step turns it into [a,b].
                    Value = Value.Replace("],[", ",");
                }

                // Service Camera, action take, callbackId cb7 and arguments [a,b] give
                // "Camera/take/cb7/[a,b]".
                newFormat = string.Format("{0}/{1}/{2}/{3}", service, action, callbackId, Value);

                #region "XamarinFormsResult"
                ResultTask = new TaskCompletionSource<string>();

                // The handler runs on a pool thread while this thread waits. Task.Result blocks
                // until a subscriber calls ResultTask.SetResult, so a subscriber that never
                // completes it leaves the script call waiting. A missing subscriber or a faulted
                // task comes out of Wait and is logged below.
                Task.Run(() =>
                {
                    MessageReceived.Invoke(this, null, newFormat);
                    ResultString = ResultTask.Task.Result;
                }).Wait();

                return ResultString;

                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[Exception][VWWebViewScriptMessageHandler][exec] : " + ex.Message);
            }

            // Reached only after an exception, and then ResultString still holds the empty string.
            return ResultString;
        }

        string EncodeAsJsMessage(string WindowsFormat, string AppCallbackId)
        {
            return "";
        }

        private bool verifySecret(string action, int bridgeSecret)
        {
            return true;
        }

        #region "Java Script Calls"
        [Export]
        [JavascriptInterface]
        public void setNativeToJsBridgeMode(int bridgeSecret, int value)
        {
        }

        [Export]
        [JavascriptInterface]
        public string retrieveJsMessages(int bridgeSecret, bool fromOnlineEvent)
        {
            return "";
        }
        #endregion

        /// <summary>
        /// Removes CR, LF and tab characters, then the two-character sequences backslash-quote and
        /// backslash-t, then trims. Escaped quotes are dropped entirely rather than unescaped.
        /// </summary>
        private string RemoveFormating(string value)
        {
            value = Regex.Replace(value, @"\r\n?|\n|\t", string.Empty);
            value = value.Replace("\\\"", string.Empty);
            value = value.Replace("\\t", string.Empty);
            value = value.Trim();
            return value;
        }
        #endregion
    }
}
