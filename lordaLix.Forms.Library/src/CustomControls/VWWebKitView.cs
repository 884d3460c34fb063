using System;
using Xamarin.Forms;

namespace lordaLix.Forms.Library.CustomControls
{
    /// <summary>
    /// The web view that hosts the web application. The platform renderer loads Source, runs the
    /// scripts asked for through ScriptRequested, and hands messages from the page's
    /// "xamanywhere" bridge to OnMessageReceived.
    /// </summary>
    public class VWWebKitView : View, IDisposable
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(string), typeof(VWWebKitView), null, BindingMode.OneWay);
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Raised by ExecuteJS with the script data; the renderer runs it in the page.
        /// </summary>
        public event EventHandler<string> ScriptRequested;

        /// <summary>
        /// The renderer clears the web cache and cookies when this is raised.
        /// </summary>
        public event EventHandler ClearCookiessAndCache;

        /// <summary>
        /// Raised with each message the page sends to native code.
        /// </summary>
        public event EventHandler<string> MessageReceived;

        public void ExecuteJS(string script)
        {
            var handler = ScriptRequested;
            if (handler != null) handler(this, script);
        }

        public void OnMessageReceived(string message)
        {
            var handler = MessageReceived;
            if (handler != null) handler(this, message);
        }

        /// <summary>
        /// Drops every handler, so a discarded view no longer reaches its page or renderer.
        /// </summary>
        public void Dispose()
        {
            ScriptRequested = null;
            ClearCookiessAndCache = null;
            MessageReceived = null;
        }
    }
}
