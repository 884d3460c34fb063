/*
 * Modal page that shows content in a browser control and reports back through a
 * TaskCompletionSource. The binding context, a string dictionary, holds a "content" JSON text. Its
 * "source" value is kept and handed to the browser's SourceString each time the page appears. Done
 * completes the task with status "cancelled" and closes the modal; Print inverts the browser's
 * Print flag and closes the modal without completing the task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using lordaLix.RT;

namespace lordaLix.Forms.Library
{
    public partial class PrintPage : PageBase
    {
        TaskCompletionSource<Dictionary<string, string>> _tcs;
        /// <summary>
        /// Starts as about:blank, so the browser gets a blank page when no binding context has
        /// supplied a source.
        /// </summary>
        string source = "about:blank";

        public PrintPage(TaskCompletionSource<Dictionary<string, string>> tcs)
        {
            try
            {
                InitializeComponent();
                _tcs = tcs;
                // The browser is sized to the full device dimensions reported by AppManager.
                browser.HeightRequest = lordaLix.RT.AppManager.Device_Height;
                browser.WidthRequest = lordaLix.RT.AppManager.Device_Width;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void DoneClicked(object sender, EventArgs ea)
        {
            try
            {
                var returnArgs = new Dictionary<string, string>();
                returnArgs["status"] = "cancelled";
                // TrySetResult does not throw if the task was already completed, for example by an
                // earlier tap.
                _tcs.TrySetResult(returnArgs);
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.Error, "[PrintPage.DoneClicked] Exception ", ex);
            }
        }

        public void PrintClicked(object sender, EventArgs ea)
        {
            try
            {
                // The flag is inverted rather than set to true, so each tap changes its value.
                browser.Print = !browser.Print;
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.Error, "[PrintPage.PrintClicked] Exception ", ex);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // Only a Dictionary<string, string> is read; any other binding context keeps the
                // current source. For content of {"mode":"offline","source":"<p>x</p>"}, source
                // becomes "<p>x</p>"; both switch branches assign the same value, so mode does not
                // change the result.
                if (BindingContext != null && BindingContext is Dictionary<string, string>)
                {
                    // A missing "content" key or missing "mode" or "source" value throws, and the
                    // exception is rethrown to the caller.
                    JObject json = JObject.Parse((BindingContext as Dictionary<string, string>)["content"]);
                    string printmode = json.GetValue("mode").ToString();
                    string printsource = json.GetValue("source").ToString();

                    switch(printmode)
                    {
                        case "offline":
                            source = printsource;
                            break;
                        default:
                            source = printsource;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                // Runs on every appearance, so the browser loads whatever source the latest
                // binding context supplied.
                browser.SourceString = source;
            }
            catch (Exception ex)
            {
                lordaLix.RT.AppManager.Timber.Log(LogSeverity.Error, "[PrintPage.OnAppearing] Exception ", ex);
            }
        }
    }
}
