using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using lordaLix.RT;
using lordaLix.RT.Library;

namespace lordaLix.UI
{
    /// <summary>
    /// Runs the page's plugin requests. A request names an AnywherePlugin (e.g. "Geo" or
    /// "GeoPlugin", any case) and one of its methods that takes a PluginRequest; the plugins are
    /// the PluginBase classes of this assembly, found by reflection, one instance of each per
    /// NativeExecution, kept so that a plugin's state (a pending scan, the last tracker) lasts
    /// between requests. Every PluginResult a plugin dispatches comes back, as script text, through
    /// the callback given to the constructor (VWWebPage.CommandExecuted). An unknown plugin or
    /// method, or a method that throws, is answered with an ERROR result.
    /// </summary>
    public class NativeExecution
    {
        private static readonly Dictionary<string, Type> PluginTypes = FindPlugins();

        private readonly EventHandler<string> commandExecuted;
        private readonly Dictionary<Type, PluginBase> plugins = new Dictionary<Type, PluginBase>();

        /// <summary>
        /// The callback also becomes PluginBase.DefaultCommandExecuted, so plugins made elsewhere
        /// (the printer helper) answer the page that was made last.
        /// </summary>
        public NativeExecution(EventHandler<string> commandExecuted)
        {
            this.commandExecuted = commandExecuted;
            PluginBase.DefaultCommandExecuted = commandExecuted;
        }

        /// <summary>
        /// Plugin classes by name, with and without the "Plugin" suffix, ignoring case.
        /// </summary>
        private static Dictionary<string, Type> FindPlugins()
        {
            Dictionary<string, Type> found = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (Type t in typeof(NativeExecution).Assembly.GetTypes()
                .Where(t => typeof(PluginBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
            {
                found[t.Name] = t;
                if (t.Name.EndsWith("Plugin", StringComparison.OrdinalIgnoreCase))
                    found[t.Name.Substring(0, t.Name.Length - "Plugin".Length)] = t;
            }
            return found;
        }

        public void ProcessPluginRequest(PluginRequest request)
        {
            string callbackId = request?.hdr?.CallbackId;
            try
            {
                string pluginName = request.hdr.Plugin;
                string methodName = request.hdr.Action;
                Type pluginType;
                if (string.IsNullOrEmpty(pluginName) || !PluginTypes.TryGetValue(pluginName, out pluginType))
                {
                    throw new Exception("Unknown plugin : " + pluginName);
                }
                MethodInfo method = pluginType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase)
                        && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(PluginRequest));
                if (method == null)
                {
                    throw new Exception("Unknown method : " + pluginName + "." + methodName);
                }

                PluginBase plugin = GetPlugin(pluginType);
                AppManager.Timber?.Log(LogSeverity.Debug, "[NativeExecution.ProcessPluginRequest] " + pluginType.Name + "." + method.Name + " : " + callbackId);
                object ret = method.Invoke(plugin, new object[] { request });
                // Async methods report their own results; one that still fails is answered here.
                Task pending = ret as Task;
                if (pending != null)
                {
                    pending.ContinueWith(t => SendResult(new PluginResult(callbackId, PluginResult.Status.ERROR, t.Exception.GetBaseException())),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception ex)
            {
                Exception cause = (ex as TargetInvocationException)?.InnerException ?? ex;
                AppManager.Timber?.Log(LogSeverity.Error, "[NativeExecution.ProcessPluginRequest] Exception ", cause);
                SendResult(new PluginResult(callbackId, PluginResult.Status.ERROR, cause));
            }
        }

        private PluginBase GetPlugin(Type pluginType)
        {
            PluginBase plugin;
            if (!plugins.TryGetValue(pluginType, out plugin))
            {
                plugin = (PluginBase)Activator.CreateInstance(pluginType);
                plugin.CommandExecuted = commandExecuted;
                plugins[pluginType] = plugin;
            }
            return plugin;
        }

        private void SendResult(PluginResult result)
        {
            commandExecuted?.Invoke(this, result.ToString());
        }
    }
}
