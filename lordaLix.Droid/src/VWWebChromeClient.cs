using System;
using Android.Webkit;
using Java.Security;
using Newtonsoft.Json.Linq;

namespace lordaLix.Droid
{
    public class VWWebChromeClient : WebChromeClient
    {
        /// <summary>
        /// Kept so the gap_init branch calls SetNetworkAvailable on the WebView this client was
        /// built for, not on the view passed to each callback.
        /// </summary>
        private WebView CurrentWebView;

        public VWWebChromeClient(WebView webView)
        {
            CurrentWebView = webView;
        }

        #region "Alert"
        public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
        {
            lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "Alert Message: " + message);
            // Just cancel the alert so the method returns and Javascript code continues at this point
            result.Cancel();
            // Returning true tells the WebView the alert is handled, so it shows no dialog of its
            // own.
            return true;
        }
        #endregion

        #region "Prompt"
        /// <summary>
        /// Returns the answer for the prompt. Recognised gap prefixes get an empty string and an
        /// allowed gap_init gets the secret. A null or unrecognised default value, or an exception
        /// that reaches the outer catch, gets null, which makes OnJsPrompt cancel.
        /// </summary>
        private string promptOnJsPrompt(string url, string message, string defaultValue)
        {
            try
            {
                // The bare prefix "gap:" already passes Length > 3, and its Substring(4) is empty.
                // Any failure inside this branch is logged and still answered with an empty
                // string.
                if (defaultValue != null && defaultValue.Length > 3 && defaultValue.StartsWith("gap:"))
                {
                    try
                    {
                        var @params = new JArray(defaultValue.Substring(4));
                        int bridgeSecret = -1;
                        int.TryParse(@params[0].ToString(), out bridgeSecret);
                        var service = @params[1].ToString();
                        var action = @params[2].ToString();
                        var callbackId = @params[3].ToString();
                        string ResultString = "";
                        return ResultString ?? ""; // Return results
                    }
                    catch (Exception ex)
                    {
                        lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebChromeClient][OnJsPrompt] Exception: " + ex.Message);
                        return "";
                    }
                }
                else
                if (defaultValue != null && defaultValue.StartsWith("gap_bridge_mode:"))
                {
                    try
                    {
                        int bridgeSecret = -1;
                        // Skips the 16 characters of "gap_bridge_mode:". On bad input TryParse
                        // writes 0 and overwrites the -1.
                        int.TryParse(defaultValue.Substring(16), out bridgeSecret);
                    }
                    catch (Exception ex)
                    {
                        lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebChromeClient][OnJsPrompt] Exception: " + ex.Message);
                    }
                    return "";
                }
                else
                if (defaultValue != null && defaultValue.StartsWith("gap_poll:"))
                {
                    int bridgeSecret = -1;
                    int.TryParse(defaultValue.Substring(9), out bridgeSecret);
                    try
                    {
                        string ResultString = "";
                        return ResultString ?? "";
                    }
                    catch (Exception ex)
                    {
                        lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebChromeClient][OnJsPrompt] Exception: " + ex.Message);
                    }
                    return "";
                }
                else
                if (defaultValue != null && defaultValue.StartsWith("gap_init:"))
                {
                    // StartsWith("http") also admits https URLs. A null url throws here, and the
                    // outer catch returns null, which cancels the prompt.
                    if (url.StartsWith("file:") || url.StartsWith("content://") || url.StartsWith("http"))
                    {
                        int bridgeMode = -1;
                        int.TryParse(defaultValue.Substring(9), out bridgeMode);
                        CurrentWebView.SetNetworkAvailable(true);
                        return generateBridgeSecret().ToString() ?? "";
                    }
                    else
                    {
                        lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[VWWebChromeClient][OnJsPrompt] : gap_init called from restricted url: " + url);
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[Exception][VWWebChromeClient][promptOnJsPrompt] :" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Confirm with an empty string still gives the script a string. Only a null result leads
        /// to Cancel, and the page's prompt() call then returns null.
        /// </summary>
        public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
        {
            try
            {
                string ResultString = promptOnJsPrompt(url, message, defaultValue);
                if (ResultString != null)
                {
                    result.Confirm(ResultString);
                }
                else
                {
                    result.Cancel();
                }
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[Exception][VWWebChromeClient][OnJsPrompt] :" + ex.Message);
            }
            // Always true, so the WebView never shows its own prompt dialog, even after an
            // exception.
            return true;
        }
        #endregion

        private int generateBridgeSecret()
        {
            int rand = 0;
            try
            {
                SecureRandom randGen = new SecureRandom();
                // NextInt(int.MaxValue) yields 0 through int.MaxValue - 1. If SecureRandom fails,
                // the error is logged and 0 is returned.
                rand = randGen.NextInt(int.MaxValue);
                return rand;
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(lordaLix.RT.LogSeverity.Error, "[Exception][VWWebChromeClient][generateBridgeSecret] :" + ex.Message);
            }
            return rand;
        }
    }
}
