/*
 * Places a phone call for the web page. The request data must be a JSON object whose No field,
 * matched ignoring case, holds the number passed to the platform call service. Ok is sent after
 * MakeCall returns. Missing data or a missing No field throws and is returned as an Error without
 * logging.
 */
using System;

using lordaLix.RT.Library;
using lordaLix.RT.Native.Utils;

using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace lordaLix.UI.AnywherePlugins
{
    class PhoneDialPlugin : PluginBase
    {
        public PhoneDialPlugin()
        {
        }

        public void PhoneDial(PluginRequest requestData)
        {
            try
            {
                var obj = JObject.Parse(requestData.data);

                DependencyService.Get<IPhoneCall>().MakeCall(obj.GetValue("No", StringComparison.OrdinalIgnoreCase).ToString());

                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Ok));
            }
            catch (Exception ex)
            {
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }
    }
}
