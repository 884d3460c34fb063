/*
 * Runs one print job at a time for the web page. Print reads print_props and print_content from
 * the request and hands a TaskCompletionSource to the platform printer controller and to a
 * PrintPage shown modally over the detail page. It then waits until one of them completes the task
 * with a string dictionary, which is returned as JSON. While the _tcs field is set, a print is in
 * progress and a second request fails with an error.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using lordaLix.RT;
using lordaLix.RT.Library;
using Xamarin.Forms;

using lordaLix.Forms.Library;

namespace lordaLix.UI.AnywherePlugins
{
    public class PrintPlugin : PluginBase
    {
        /// <summary>
        /// Non-null while a print is running. The printer controller or PrintPage completes it;
        /// this class does not.
        /// </summary>
        TaskCompletionSource<Dictionary<string, string>> _tcs;

        public async void Print(PluginRequest options)
        {
            // Stays null unless this call starts the print, so the finally block of a rejected
            // concurrent request leaves the running print's field alone.
            TaskCompletionSource<Dictionary<string, string>> mine = null;
            try
            {
                if (options != null)
                {
                    // A missing print_props or print_content makes GetValue return null and
                    // ToString throw, before any print state is set.
                    var data = JObject.Parse(options.data);
                    var print_props = data.GetValue("print_props").ToString();
                    var print_content = data.GetValue("print_content").ToString();

                    if (_tcs == null)
                    {
                        _tcs = mine = new TaskCompletionSource<Dictionary<string, string>>();

                        DependencyService.Get<IPrinterController>().Initialize(_tcs, print_props);

                        var bindingContext = new Dictionary<string, string>();
                        bindingContext["content"] = print_content;

                        // Without a master-detail main page no PrintPage is shown, and only the
                        // printer controller can complete the task awaited below.
                        if (Application.Current.MainPage is MasterDetailPage)
                        {
                            if (Application.Current.MainPage is MasterDetailPage)
                            {
                                await (Application.Current.MainPage as MasterDetailPage).Detail?.Navigation.PushModalAsync(new PrintPage(_tcs)
                                {
                                    BindingContext = bindingContext
                                });
                            }
                        }
                        var printResult = await _tcs.Task;
                        _tcs = null;

                        DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.Ok, JsonConvert.SerializeObject(printResult)));
                    }
                    else
                        throw new Exception($"Print already in Progress!");
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Warn, ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
            finally
            {
                // Clears the field only when this request started the running print.
                if (_tcs == mine)
                    _tcs = null;
            }
        }
    }
}
