/*
 * Runs the full service round trip against a loopback HttpListener. ServiceHelper builds a
 * request, ExecuteService posts it, and the reply is read back through the same helper. The
 * constructor picks a free port and starts a background loop that records each request's path,
 * Authorization header and body, then answers with replyStatus and replyBody. It also sets
 * AppManager's context, token, login flag and selected server, and whitelists the base URL. Each
 * test sets the reply fields before calling ExecuteService, because the loop reads them when a
 * request arrives.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using lordaLix.RT;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Library.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace lordaLix.Tests.RT
{
    /// <summary>
    /// ServiceHelper builds the request envelope, ServiceExecutor posts it, and ServiceHelper
    /// reads the reply envelope; a local HttpListener plays the business-service server.
    /// </summary>
    public class ServiceEnvelopeTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;
        /// <summary>
        /// Read by Serve when a request arrives. A test must change them before ExecuteService. The
        /// defaults answer status 200 with an empty JSON object.
        /// </summary>
        private int replyStatus = 200;
        private string replyBody = "{}";
        /// <summary>
        /// Written by the listener loop on another thread. They stay null until a request arrives,
        /// which the whitelist test relies on.
        /// </summary>
        private string seenPath, seenAuthorization, seenBody;

        public ServiceEnvelopeTests()
        {
            // Binding to port 0 lets the system choose a free port. The probe is stopped at once
            // so the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = $"http://127.0.0.1:{port}/svc";
            // The prefix is the server root while baseUrl adds /svc, so any request path under
            // /svc reaches the loop.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The loop runs in the background for the life of this test instance; its task is
            // never awaited.
            Task.Run(Serve);

            TestPlatform.Register();
            // The context fills the envelope. From it the test expects ou 5, role R1, and an
            // Authorization header of TokenType plus Accesstoken, that is Bearer tok.
            AppManager.GetAppManager(new Context { User = "U1", Role = "R1", Ouinstance = 5, Language = 1, TokenType = "Bearer", Accesstoken = "tok", Servicename = "svc1" });
            // The expiry is set one hour ahead of now so the token does not count as expired
            // during the call.
            AppManager.GetAppManager().OAuthAccount = new OAuthAccount_VM("U1", null) { ExpiryTime = DateTime.Now.AddHours(1).Ticks };
            AppManager.IsOnlineLogin = true;
            AppManager.SelectedServer = new ServerInformation_VM { service_url = baseUrl };
            WhitelistHelper.AddUrlToWhitelist(baseUrl);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // Closing the listener in Dispose makes GetContextAsync throw, and the catch ends
                // the loop.
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                seenPath = ctx.Request.Url.AbsolutePath;
                seenAuthorization = ctx.Request.Headers["Authorization"];
                // The request body is read in full before any reply is written.
                using (var reader = new StreamReader(ctx.Request.InputStream))
                    seenBody = reader.ReadToEnd();
                var bytes = Encoding.UTF8.GetBytes(replyBody);
                ctx.Response.StatusCode = replyStatus;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it; the loop then waits for the next request.
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            // Also resets the static login flag and selected server, so the next test class starts
            // without this listener.
            listener.Close();
            AppManager.IsOnlineLogin = false;
            AppManager.SelectedServer = null;
        }

        /// <summary>
        /// Builds the smallest request the tests need: one token, sc_hdr_in, holding the single
        /// field hdr_1 = H. The Begin and End calls pair up around the request and around the
        /// token.
        /// </summary>
        private static ServiceHelper BuildRequest()
        {
            var svc = new ServiceHelper();
            svc.BeginRequest();
            svc.CreateToken("sc_hdr_in");
            svc.Add("hdr_1", "H");
            svc.EndToken();
            svc.EndRequest();
            return svc;
        }

        [Fact]
        public async Task Success_posts_the_context_envelope_and_reads_the_reply_tokens()
        {
            replyBody = "{\"requestid\":\"r1\",\"status\":\"service_success\",\"sc_ml_out\":[{\"guid_out\":\"g1\",\"status_d\":\"y\"}],\"informations\":[{\"error_description\":\"Saved\"}]}";
            var svc = BuildRequest();

            await svc.ExecuteService(new UIContext { Component = "cmp1" });

            // The path is service_url followed by vwserviceapi, the UI component and the context's
            // Servicename: /svc + /vwserviceapi/cmp1/svc1.
            Assert.Equal("/svc/vwserviceapi/cmp1/svc1", seenPath);
            Assert.Equal("Bearer tok", seenAuthorization);
            // The body is a JSON string that holds the request object.
            JObject sent = JObject.Parse(JsonConvert.DeserializeObject<string>(seenBody));
            Assert.Equal(5, (int)sent["context"]["ou"]);
            Assert.Equal("R1", (string)sent["context"]["role"]);
            Assert.Equal("H", (string)sent["sc_hdr_in"]["hdr_1"]);

            // The reply is fed back in. SetTokenPointer moves to the sc_ml_out array and Get reads
            // guid_out from row 0. The informations entry must appear among the rendered messages.
            svc.BeginResponse(svc.GetResponse());
            Assert.True(svc.SetTokenPointer("sc_ml_out", true));
            Assert.Equal("g1", svc.Get("guid_out", 0).ToString());
            Assert.Contains(AppManager.GetAppManager().RenderMessages(), m => m.Desc == "Saved");
        }

        /// <summary>
        /// Each row gives the error code, the server's description and the expected text. For
        /// expired_accesstoken the server text is replaced by a fixed login prompt; otherwise the
        /// description is passed through.
        /// </summary>
        [Theory]
        [InlineData("invalid_input", "Quantity must be positive", "Quantity must be positive")]
        [InlineData("expired_accesstoken", "token expired", "Token Expired.Please Login Again!")]
        public async Task Service_failure_is_posted_and_thrown(string code, string description, string expected)
        {
            replyBody = "{\"status\":\"service_failure\",\"exception\":{\"error\":\"" + code + "\",\"error_description\":\"" + description + "\"}}";

            // A failure both throws and posts a message, so the test checks the exception text and
            // the last rendered message.
            var ex = await Assert.ThrowsAsync<Exception>(() => BuildRequest().ExecuteService(new UIContext { Component = "cmp1" }));

            Assert.Equal(expected, ex.Message);
            var message = AppManager.GetAppManager().RenderMessages().Last();
            Assert.Equal(expected, message.Desc);
        }

        [Fact]
        public async Task Http_error_reaches_the_caller_as_WebException()
        {
            // Serve still writes the default body. Only the status makes the call fail, and the
            // error reaches the caller as WebException, not wrapped.
            replyStatus = 500;

            await Assert.ThrowsAsync<WebException>(() => BuildRequest().ExecuteService(new UIContext { Component = "cmp1" }));
        }

        [Fact]
        public async Task Service_url_off_the_whitelist_is_not_called()
        {
            // The test expects that rebuilding AppManager from the current user context leaves
            // baseUrl off the whitelist, so ExecuteService returns without sending anything.
            AppManager.GetAppManager(AppManager.GetAppManager().GetUserContext());
            AppManager.GetAppManager().OAuthAccount = new OAuthAccount_VM("U1", null) { ExpiryTime = DateTime.Now.AddHours(1).Ticks };
            replyBody = "{\"status\":\"service_success\"}";

            await BuildRequest().ExecuteService(new UIContext { Component = "cmp1" });

            Assert.Null(seenPath);
        }
    }
}
