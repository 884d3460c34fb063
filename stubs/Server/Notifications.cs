// The replacement of the app's back end (a stand-in): the notification service (RNSHelper's calls).
// Devices register under the signed-in user; messages are addressed to users (data/notifications.json),
// so every device of a user sees that user's messages. The app id in the list/confirm/delete URLs is
// not used to pick messages (the app sends a placeholder there).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace lordaLix.Server
{
    public static class Notifications
    {
        public static void Map(WebApplication app, Store store)
        {
            // POST/DELETE /notificationservice/devices/{platform}/{token}/appid/{appid}: the token may hold
            // '/' (Base64), so the rest of the path is split at its last "/appid/".
            app.MapPost("/notificationservice/devices/{platform}/{**rest}", (HttpContext http, string platform, string rest) =>
                Device(store, http, platform, rest, true));
            app.MapDelete("/notificationservice/devices/{platform}/{**rest}", (HttpContext http, string platform, string rest) =>
                Device(store, http, platform, rest, false));

            // GET /notificationservice/appid/{appid}/{sortOrder}/{readStatus}?messagesForDays=&showRowCountOnly=
            app.MapGet("/notificationservice/appid/{appid}/{sortOrder}/{readStatus}", (HttpContext http, string appid, string sortOrder, string readStatus) =>
            {
                Session s = store.Check(http.Request.Headers.Authorization);
                if (s == null)
                {
                    return Program.TokenRefused();
                }
                IEnumerable<JObject> list = Mine(store, s.User);
                if (readStatus.Equals("UnRead", StringComparison.OrdinalIgnoreCase))
                {
                    list = list.Where(m => !(bool)m["read"]);
                }
                else if (readStatus.Equals("Read", StringComparison.OrdinalIgnoreCase))
                {
                    list = list.Where(m => (bool)m["read"]);
                }
                int days;
                if (int.TryParse(http.Request.Query["messagesForDays"], out days))
                {
                    DateTime from = DateTime.UtcNow.AddDays(-days);
                    list = list.Where(m => DateTime.Parse((string)m["sentOn"]).ToUniversalTime() >= from);
                }
                list = sortOrder.Equals("OldestFirst", StringComparison.OrdinalIgnoreCase)
                    ? list.OrderBy(m => (string)m["sentOn"])
                    : list.OrderByDescending(m => (string)m["sentOn"]);
                List<JObject> found = list.ToList();
                var reply = new JObject { ["rowcnt"] = found.Count };
                if (http.Request.Query["showRowCountOnly"] != "1")
                {
                    var msgs = new JArray();
                    foreach (JObject m in found)
                    {
                        JObject c = (JObject)m.DeepClone();
                        c.Remove("user");
                        msgs.Add(c);
                    }
                    reply["messages"] = msgs;
                }
                return Program.Json(reply);
            });

            // POST /notificationservice/notifications/Device/appid/{appid}/{msgNo}/confirm: marks the message read.
            app.MapPost("/notificationservice/notifications/Device/appid/{appid}/{msgNo}/confirm", (HttpContext http, string appid, string msgNo) =>
            {
                Session s = store.Check(http.Request.Headers.Authorization);
                if (s == null)
                {
                    return Program.TokenRefused();
                }
                JObject m = Mine(store, s.User).FirstOrDefault(x => (string)x["msgno"] == msgNo);
                if (m == null)
                {
                    return Program.Json(new JObject { ["error"] = "not_found", ["error_description"] = "No message " + msgNo }, 404);
                }
                lock (store.Messages)
                {
                    m["read"] = true;
                }
                return Results.Text("", "text/plain");
            });

            // DELETE /notificationservice/appid/{appid}/notifications/Device/messageNos with {"messageNos":[...]}.
            app.MapDelete("/notificationservice/appid/{appid}/notifications/Device/messageNos", async (HttpContext http, string appid) =>
            {
                Session s = store.Check(http.Request.Headers.Authorization);
                if (s == null)
                {
                    return Program.TokenRefused();
                }
                string raw;
                using (var reader = new StreamReader(http.Request.Body))
                {
                    raw = await reader.ReadToEndAsync();
                }
                List<string> nos;
                try
                {
                    JToken body = JToken.Parse(raw);
                    JToken arr = body.Type == JTokenType.Object ? body["messageNos"] : body;
                    nos = arr.Select(x => (string)x).ToList();
                }
                catch (Exception)
                {
                    return Program.Json(new JObject { ["error"] = "invalid_request", ["error_description"] = "Expected {\"messageNos\":[...]}" }, 400);
                }
                var deleted = new JArray();
                lock (store.Messages)
                {
                    foreach (JObject m in store.Messages.Where(x => (string)x["user"] == s.User && nos.Contains((string)x["msgno"])).ToList())
                    {
                        store.Messages.Remove(m);
                        deleted.Add(m["msgno"]);
                    }
                }
                return Program.Json(new JObject { ["messageNos"] = deleted });
            });
        }

        static List<JObject> Mine(Store store, string user)
        {
            lock (store.Messages)
            {
                return store.Messages.Where(m => string.Equals((string)m["user"], user, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        static IResult Device(Store store, HttpContext http, string platform, string rest, bool register)
        {
            Session s = store.Check(http.Request.Headers.Authorization);
            if (s == null)
            {
                return Program.TokenRefused();
            }
            int at = (rest ?? "").LastIndexOf("/appid/", StringComparison.Ordinal);
            if (at <= 0)
            {
                return Program.Json(new JObject { ["error"] = "invalid_request", ["error_description"] = "Expected {token}/appid/{appid}" }, 400);
            }
            string key = platform + "/" + Uri.UnescapeDataString(rest.Substring(0, at)) + "/" + rest.Substring(at + 7);
            lock (store.Devices)
            {
                if (register)
                {
                    store.Devices[key] = s.User;
                }
                else
                {
                    store.Devices.Remove(key);
                }
            }
            return Results.Text("", "text/plain");
        }
    }
}
