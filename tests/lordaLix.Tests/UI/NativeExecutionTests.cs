using System.Collections.Generic;
using lordaLix.RT.Library;
using lordaLix.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lordaLix.Tests.UI
{
    /// <summary>
    /// The page's plugin bridge: a parsed page message goes to the AnywherePlugin and method its
    /// header names, and every answer comes back as script text through the page's callback.
    /// </summary>
    public class NativeExecutionTests
    {
        private readonly List<string> answers = new List<string>();

        /// <summary>
        /// The plugins run inside the started app, whose Forms platform has registered the app's services: a service
        /// looked up before that (e.g. after another test's headless platform) would stay missing in this process.
        /// </summary>
        static NativeExecutionTests()
        {
            SignIn.SignInPhone.Start(SignIn.SignInPhone.NewDataDir(), out _);
            SignIn.SignInPhone.Reset();
        }

        private NativeExecution Bridge()
        {
            return new NativeExecution((sender, result) => answers.Add(result));
        }

        private static PluginRequest Request(string callbackId, string plugin, string action)
        {
            return PluginRequest.Parse("{\"hdr\":{\"CallbackId\":\"" + callbackId + "\",\"Plugin\":\"" + plugin + "\",\"Action\":\"" + action + "\"}," +
                "\"meta\":{\"Component\":\"cmp1\",\"Task\":\"trk\"},\"data\":{}}");
        }

        [Theory]
        [InlineData("Geo")]
        [InlineData("GeoPlugin")]
        [InlineData("geoplugin")]
        public void A_request_runs_the_named_plugin_method_and_its_result_comes_back_through_the_callback(string plugin)
        {
            var request = Request("cb-1", plugin, "StopAllTracking");

            Bridge().ProcessPluginRequest(request);

            var answer = Assert.Single(answers);
            var json = JObject.Parse(answer);
            Assert.Equal("cb-1", (string)json["CallbackId"]);
            Assert.Equal("OK", (string)json["StatusName"]);
            // GeoPlugin.StopAllTracking itself appends its suffix to the request's task.
            Assert.Equal("trk_gtsp", request.meta.Task);
        }

        [Theory]
        [InlineData("NoSuchPlugin", "StopAllTracking")]
        [InlineData("Geo", "NoSuchMethod")]
        [InlineData("Geo", "GetStartTrackingResult")]
        [InlineData("", "StopAllTracking")]
        public void An_unknown_plugin_or_method_is_answered_with_an_error(string plugin, string action)
        {
            Bridge().ProcessPluginRequest(Request("cb-2", plugin, action));

            var json = JObject.Parse(Assert.Single(answers));
            Assert.Equal("cb-2", (string)json["CallbackId"]);
            Assert.Equal("ERROR", (string)json["StatusName"]);
            Assert.NotNull(json["Data"]["Error"]);
        }
    }
}
