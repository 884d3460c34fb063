using System;

namespace lordaLix.RT.Library
{
    /// <summary>
    /// Base of the native plugins the web page calls. A plugin answers with DispatchPluginResult,
    /// which hands the result's JSON to the page bridge: the plugin's own CommandExecuted when
    /// the bridge set one, else the bridge registered in DefaultCommandExecuted (for plugins
    /// created elsewhere, such as the printer helper).
    /// </summary>
    public class PluginBase
    {
        /// <summary>
        /// The bridge of the current web page; the handler runs the JSON as
        /// anywhere.callbackFromNative(json) in the page.
        /// </summary>
        public static EventHandler<string> DefaultCommandExecuted { get; set; }

        public EventHandler<string> CommandExecuted { get; set; }

        public virtual void DispatchPluginResult(PluginResult result)
        {
            try
            {
                EventHandler<string> handler = CommandExecuted ?? DefaultCommandExecuted;
                if (handler != null && result != null)
                {
                    handler(this, result.ToString());
                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.WARN, "[PluginBase.DispatchPluginResult] No page to receive " + result?.ToString());
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[PluginBase.DispatchPluginResult] Exception ", ex);
            }
        }
    }
}
