// The replacement of the app's back end (a stand-in): a small ASP.NET Core server on 127.0.0.1 that
// answers only the HTTP calls the app's code makes (discovery, the OAuth authorize redirect, the
// security API, the business-service envelope, the notification service and the file service),
// from the data files under data/ and from what the app sends it.
//
//   dotnet run --project stubs/Server -- --port 5080 [--user NAME] [--token-lifetime SECONDS] [--data DIR]
//   (--urls http://127.0.0.1:5080 works as well; --port 0 takes a free port and prints it)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lordaLix.Server
{
    public static class Program
    {
        static Store store;

        public static async Task Main(string[] args)
        {
            string port = null, user = null, dataDir = Path.Combine(AppContext.BaseDirectory, "data");
            int lifetime = 3600;
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string next = i + 1 < args.Length ? args[i + 1] : null;
                if (a == "--port" && next != null) { port = next; i++; }
                else if (a == "--user" && next != null) { user = next; i++; }
                else if (a == "--data" && next != null) { dataDir = next; i++; }
                else if (a == "--token-lifetime" && next != null) { lifetime = int.Parse(next); i++; }
                else { rest.Add(a); }
            }
            store = new Store(dataDir, user, lifetime);

            var builder = WebApplication.CreateBuilder(rest.ToArray());
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (port != null)
            {
                builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            }
            else if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            var app = builder.Build();

            app.Use(async (http, next) =>
            {
                await next();
                Console.WriteLine($"{http.Request.Method} {http.Request.Path}{http.Request.QueryString} -> {http.Response.StatusCode}");
            });

            // Discovery and notification categories (read by ServiceExecutor.FetchServerDetails, no token).
            app.MapGet("/unify_discovery.json", (HttpContext http) => Json(Discovery(Self(http.Request))));
            app.MapGet("/unify_notifcn.json", () => Results.Text(store.NotifCategories, "application/json"));
            app.MapGet("/sencha/{**page}", () => Results.Text(store.SenchaPage, "text/html"));

            // Sign-in service (implicit flow): {security path}/connect/authorize.
            app.MapGet("/connect/authorize", (HttpContext http) => Authorize(http, ""));
            app.MapGet("/{prefix}/connect/authorize", (HttpContext http, string prefix) => Authorize(http, "/" + prefix));

            // Security API.
            app.MapGet("/vwsecurityapi/me/allowedcontexts", (HttpContext http) => AllowedContexts(http));
            app.MapGet("/vwsecurityapi/me/menu", (HttpContext http) => Menu(http));
            app.MapDelete("/vwsecurityapi/me/appsessionid", (HttpContext http) =>
            {
                Session s = store.Check(http.Request.Headers.Authorization);
                if (s == null)
                {
                    return TokenRefused();
                }
                store.End(s);
                return Results.Text("", "application/json");
            });

            // Business services.
            app.MapPost("/vwserviceapi/{component}/{service}", (HttpContext http, string component, string service) => ServiceCall(http, component, service));

            Notifications.Map(app, store);
            Files.Map(app, store);

            await app.StartAsync();
            foreach (string url in app.Urls)
            {
                Console.WriteLine("lordaLix replacement server listening on " + url + " (user " + store.DefaultUser + ", token lifetime " + store.TokenLifetimeSeconds + " s)");
            }
            await app.WaitForShutdownAsync();
        }

        #region Helpers

        public static IResult Json(JToken token, int status = 200)
        {
            return Results.Text(token.ToString(Formatting.None), "application/json", null, status);
        }

        /// <summary>The server's own address as the app reached it, e.g. http://127.0.0.1:5080.</summary>
        static string Self(HttpRequest request)
        {
            return request.Scheme + "://" + request.Host.Value;
        }

        public static IResult TokenRefused()
        {
            return Json(new JObject { ["error"] = "expired_accesstoken", ["error_description"] = "The access token is not valid or has ended." }, 401);
        }

        /// <summary>discovery.json with "{self}" in its strings replaced by the server's own address.</summary>
        static JObject Discovery(string self)
        {
            JObject d = (JObject)store.Discovery.DeepClone();
            foreach (JValue v in d.Descendants().OfType<JValue>().Where(x => x.Type == JTokenType.String).ToList())
            {
                v.Value = ((string)v.Value).Replace("{self}", self);
            }
            return d;
        }

        static string Describe(JArray list, string key, string value)
        {
            JToken t = list.FirstOrDefault(x => string.Equals((string)x[key], value, StringComparison.OrdinalIgnoreCase));
            return t == null ? value : (string)t["d"];
        }

        #endregion

        #region Sign-in

        static IResult Authorize(HttpContext http, string prefix)
        {
            IQueryCollection q = http.Request.Query;
            string redirect = q["redirect_uri"];
            string state = q["state"];
            Uri redirectUri;
            if (string.IsNullOrEmpty(redirect) || !Uri.TryCreate(redirect, UriKind.Absolute, out redirectUri))
            {
                return Json(new JObject { ["error"] = "invalid_request", ["error_description"] = "redirect_uri is missing or not absolute." }, 400);
            }
            if (!string.Equals(q["response_type"], "token", StringComparison.Ordinal))
            {
                return Results.Redirect(redirect + "#error=unsupported_response_type&state=" + Uri.EscapeDataString(state ?? ""));
            }
            // A sign-in cookie whose session has not ended keeps its user; otherwise the configured user signs in.
            string cookieId = http.Request.Cookies["srv.session"];
            string user = store.CookieUser(cookieId);
            if (user == null)
            {
                // The sign-in page's answer (login=NAME) signs that user in; a user who signed out is asked again
                // (the sign-in page) before the configured user is signed in without a question.
                user = q["login"];
                if (string.IsNullOrEmpty(user) && store.SignedOut(store.DefaultUser))
                {
                    return SignInPage(http);
                }
                if (string.IsNullOrEmpty(user))
                {
                    user = store.DefaultUser;
                }
                if (store.FindUser(user) == null)
                {
                    return Results.Redirect(redirect + "#error=access_denied&error_description=" + Uri.EscapeDataString("Unknown user " + user) + "&state=" + Uri.EscapeDataString(state ?? ""));
                }
                store.SignedIn(user);
                cookieId = Guid.NewGuid().ToString("N");
            }
            string scope = q["scope"];
            Session s = store.Issue(user, cookieId, Self(http.Request) + prefix, q["client_id"], scope);
            http.Response.Cookies.Append("srv.session", cookieId, new CookieOptions { Path = "/", HttpOnly = true });
            http.Response.Cookies.Append("srv.user", user, new CookieOptions { Path = "/" });
            string fragment = "access_token=" + Uri.EscapeDataString(s.Token)
                + "&token_type=Bearer"
                + "&expires_in=" + store.TokenLifetimeSeconds
                + "&scope=" + Uri.EscapeDataString(scope ?? "")
                + "&state=" + Uri.EscapeDataString(state ?? "");
            return Results.Redirect(redirect + "#" + fragment);
        }

        /// <summary>The sign-in page: a form that asks for the user name and sends it back to this address as login=NAME.</summary>
        static IResult SignInPage(HttpContext http)
        {
            var fields = new System.Text.StringBuilder();
            foreach (var kv in http.Request.Query)
            {
                fields.Append("<input type=\"hidden\" name=\"" + System.Net.WebUtility.HtmlEncode(kv.Key) + "\" value=\"" + System.Net.WebUtility.HtmlEncode(kv.Value.ToString()) + "\"/>");
            }
            string html = "<html><head><title>Sign in</title></head><body><form method=\"get\" action=\"" + System.Net.WebUtility.HtmlEncode(http.Request.Path.Value) + "\">"
                + fields + "<label>User name <input type=\"text\" name=\"login\"/></label><button type=\"submit\">Sign in</button></form></body></html>";
            return Results.Text(html, "text/html");
        }

        #endregion

        #region Security API

        static IResult AllowedContexts(HttpContext http)
        {
            Session s = store.Check(http.Request.Headers.Authorization);
            if (s == null)
            {
                return TokenRefused();
            }
            JObject u = store.FindUser(s.User);
            var roles = new JArray();
            foreach (JProperty r in ((JObject)u["roles"]).Properties())
            {
                var ous = new JArray(r.Value.Select(id => new JObject { ["id"] = (string)id, ["d"] = Describe(store.Ous, "id", (string)id) }));
                roles.Add(new JObject { ["n"] = r.Name, ["d"] = Describe(store.Roles, "n", r.Name), ["ous"] = ous });
            }
            var answer = new JObject { ["userid"] = u["name"], ["userdesc"] = u["userdesc"] };
            // Only the parts the user's record has (a record without defaults or preferences answers without them).
            if (u["userdef"] != null)
            {
                answer["userdef"] = u["userdef"];
            }
            answer["roles"] = roles;
            if (u["userpref"] != null)
            {
                answer["userpref"] = u["userpref"];
            }
            return Json(answer);
        }

        /// <summary>The menu of the role and OU asked for, when the user holds that role in that OU.</summary>
        static IResult Menu(HttpContext http)
        {
            Session s = store.Check(http.Request.Headers.Authorization);
            if (s == null)
            {
                return TokenRefused();
            }
            string role = http.Request.Query["Role"];
            string ou = http.Request.Query["OUId"];
            string appName = http.Request.Query["ConfiguredAppName"];
            JObject u = store.FindUser(s.User);
            JProperty held = ((JObject)u["roles"]).Properties().FirstOrDefault(p => p.Name.Equals(role ?? "", StringComparison.OrdinalIgnoreCase));
            if (held == null || !held.Value.Any(x => (string)x == ou))
            {
                return Json(new JObject { ["code"] = "unknown_failure", ["message"] = $"Role '{role}' in OU '{ou}' is not allowed for user '{s.User}'." });
            }
            var bpc = new JArray();
            foreach (JObject m in store.Menus)
            {
                bool roleOk = string.Equals((string)m["role"], role, StringComparison.OrdinalIgnoreCase);
                bool ouOk = m["ous"] == null || m["ous"].Any(x => (string)x == ou);
                bool appOk = m["app"] == null || string.Equals((string)m["app"], appName, StringComparison.OrdinalIgnoreCase);
                if (roleOk && ouOk && appOk)
                {
                    bpc.Add(new JObject { ["component"] = m["component"].DeepClone() });
                }
            }
            return Json(new JObject { ["bpcresponse"] = new JObject { ["bpc"] = bpc } });
        }

        #endregion

        #region Business services

        static JObject Envelope(string status)
        {
            return new JObject { ["requestid"] = Guid.NewGuid().ToString(), ["status"] = status };
        }

        static IResult Failure(string code, string description)
        {
            JObject e = Envelope("service_failure");
            e["exception"] = new JObject { ["error"] = code, ["error_description"] = description, ["stack"] = "" };
            return Json(e);
        }

        /// <summary>POST /vwserviceapi/{component}/{service}: the body is a JSON string literal holding the
        /// request JSON (or the request object itself).</summary>
        static async Task<IResult> ServiceCall(HttpContext http, string component, string service)
        {
            string raw;
            using (var reader = new StreamReader(http.Request.Body))
            {
                raw = await reader.ReadToEndAsync();
            }
            if (store.Check(http.Request.Headers.Authorization) == null)
            {
                return Failure("expired_accesstoken", "The access token is not valid or has ended.");
            }
            JObject request;
            try
            {
                JToken body = JToken.Parse(raw);
                request = body.Type == JTokenType.String ? JObject.Parse((string)body) : (JObject)body;
            }
            catch (Exception ex)
            {
                return Failure("invalid_request", "The request is not a JSON object: " + ex.Message);
            }
            JObject svc = store.Services.OfType<JObject>().FirstOrDefault(x =>
                string.Equals((string)x["component"], component, StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)x["service"], service, StringComparison.OrdinalIgnoreCase));
            if (svc == null)
            {
                return Failure("unknown_service", $"Service '{service}' of component '{component}' is not known.");
            }
            JObject reply = Envelope("service_success");
            string message = (string)svc["message"];
            switch ((string)svc["kind"])
            {
                case "upload":
                    // Stored, so that a later sync confirmation can find the records it sent.
                    store.RecordUpload(request.ToString(Formatting.None));
                    break;
                case "confirm":
                    {
                        var outs = new JArray();
                        foreach (JToken row in (request["sc_ml_in"] as JArray) ?? new JArray())
                        {
                            string guid = (string)row["guid_in"];
                            outs.Add(new JObject { ["guid_out"] = guid, ["status_d"] = store.WasUploaded(guid) ? "y" : "n" });
                        }
                        reply["sc_hdr_in"] = request["sc_hdr_in"]?.DeepClone() ?? new JObject();
                        reply["sc_ml_out"] = outs;
                        break;
                    }
                case "download":
                    reply["ai_ml_out"] = svc["files"]?.DeepClone() ?? new JArray();
                    break;
                case "reply":
                    break;
                default:
                    return Failure("unknown_service", $"Service '{service}' of component '{component}' has no handler.");
            }
            if (!string.IsNullOrEmpty(message))
            {
                reply["informations"] = new JArray(new JObject { ["error_description"] = message });
            }
            return Json(reply);
        }

        #endregion
    }
}
