/*
 * Signs a phone in online against the shared ReplacementServer and drives the loaded page through
 * phone.Execute. "script" sends a page message whose answer is run in the page as
 * anywhere.callbackFromNative. "back" sends a BACKPRESSED answer the same way. "exec" uses the
 * synchronous bridge, which returns the answer text directly. Dispose resets the sign-in state
 * after each test.
 */
using System;
using System.Linq;
using lordaLix.Tests.SignIn;
using Xunit;

namespace lordaLix.Tests.WebPage
{
    /// <summary>The web page after an online sign-in: its registered renderer loads it, and plugin answers reach it.</summary>
    public class WebPageTests : IClassFixture<ReplacementServer>, IDisposable
    {
        readonly ReplacementServer server;

        public WebPageTests(ReplacementServer server)
        {
            this.server = server;
        }

        public void Dispose() => SignInPhone.Reset();

        [Fact]
        public void PageMessage_PluginAnswerRunsInThePageThroughTheRenderer_AndTheBackKeyToo()
        {
            var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
            string main = SignInPhone.AddServerAndTap(phone, server.BaseUrl);

            string answered = phone.Execute("script {\"hdr\":{\"CallbackId\":\"c1\",\"Plugin\":\"Notification\",\"Action\":\"FetchNotifyActions\"},\"data\":{}}");
            string back = phone.Execute("back");

            Assert.DoesNotContain("busy", main);
            // Shows that the page itself was fetched from the server with the tenant parameter and
            // answered 200.
            Assert.Contains(server.Requests, r => r.StartsWith("GET /sencha/index.html?debug=False&r_tid=T100 -> 200"));
            Assert.Contains("(page script: anywhere.callbackFromNative({\"CallbackId\":\"c1\",\"Status\":1,\"StatusName\":\"OK\",\"Data\":{\"acngrps\":[", answered);
            // The back key reaches the page as a callback with the fixed id BACKPRESSED and null
            // data.
            Assert.Contains("(page script: anywhere.callbackFromNative({\"CallbackId\":\"BACKPRESSED\",\"Status\":1,\"StatusName\":\"OK\",\"Data\":null});)", back);
        }

        [Fact]
        public void Exec_SynchronousBridge_ReturnsThePluginsAnswer()
        {
            var phone = SignInPhone.Start(SignInPhone.NewDataDir(), out _);
            SignInPhone.AddServerAndTap(phone, server.BaseUrl);

            string screen = phone.Execute("exec Geo RemoveAllFences c2 {}");
            string unknown = phone.Execute("exec Nope Act c3 {}");

            Assert.Contains("(exec returned: {\"CallbackId\":\"c2\",\"Status\":1,\"StatusName\":\"OK\",\"Data\":null})", screen);
            // An unknown plugin is answered synchronously with status 3, ERROR and the plugin's
            // name in the message.
            Assert.Contains("(exec returned: {\"CallbackId\":\"c3\",\"Status\":3,\"StatusName\":\"ERROR\",\"Data\":{\"Error\":\"Unknown plugin : Nope\"}})", unknown);
        }
    }
}
