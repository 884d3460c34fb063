using System;
using Newtonsoft.Json.Linq;

namespace lordaLix.RT.Library
{
    /// <summary>
    /// A request from the web page to native code, as posted by the page:
    /// {"hdr":{"CallbackId":"...","Plugin":"...","Action":"..."},"meta":{...Metadata...},"data":...},
    /// or as the synchronous bridge (exec) sends it: "service/action/callbackId/args", args being data.
    /// Keys are matched without regard to case. data is kept as JSON text (an object or array is
    /// stored as its JSON, a string as the string itself).
    /// </summary>
    public class PluginRequest
    {
        public RequestHeader hdr = new RequestHeader();
        public Metadata meta = new Metadata();
        public string data;

        public static PluginRequest Parse(string json)
        {
            try
            {
                PluginRequest request = new PluginRequest();
                if (!json.TrimStart().StartsWith("{"))
                {
                    string[] parts = json.Split(new[] { '/' }, 4);
                    request.hdr = new RequestHeader { Plugin = parts[0], Action = parts.Length > 1 ? parts[1] : null, CallbackId = parts.Length > 2 ? parts[2] : null };
                    request.data = parts.Length > 3 && parts[3].Length > 0 ? parts[3] : null;
                    return request;
                }
                JObject jRequest = JObject.Parse(json);

                JObject jHdr = jRequest.GetValue("hdr", StringComparison.OrdinalIgnoreCase) as JObject;
                if (jHdr != null)
                {
                    request.hdr = jHdr.ToObject<RequestHeader>() ?? new RequestHeader();
                }

                JObject jMeta = jRequest.GetValue("meta", StringComparison.OrdinalIgnoreCase) as JObject;
                if (jMeta != null)
                {
                    request.meta = jMeta.ToObject<Metadata>() ?? new Metadata();
                }

                JToken jData = jRequest.GetValue("data", StringComparison.OrdinalIgnoreCase);
                if (jData != null && jData.Type != JTokenType.Null)
                {
                    request.data = jData.Type == JTokenType.String ? jData.ToString() : jData.ToString(Newtonsoft.Json.Formatting.None);
                }
                return request;
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[PluginRequest.Parse] Exception ", ex);
                throw ex;
            }
        }
    }

    /// <summary>
    /// The header of a page request: the id the page waits on for its answer, and the plugin and
    /// action (method) it asks for.
    /// </summary>
    public class RequestHeader
    {
        public string CallbackId { get; set; }
        public string Plugin { get; set; }
        public string Action { get; set; }
    }
}
