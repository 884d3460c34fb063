// The replacement of the app's back end (a stand-in): the file service that RT's FileService calls
// (lordaLix.RT/src/Library/FileService.cs):
//   POST   /fileservice/files?relPath=..&fileName=..&extension=..  body: the bytes → {"FileId","Name"}
//   GET    /fileservice/files?relPath=..&fileId=..                 → the bytes
//   DELETE /fileservice/files?relPath=..&fileId=..                 → {"FileId"}
// Files are held in memory; files under data/files/<relPath>/<fileId> are there from the start.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace lordaLix.Server
{
    public static class Files
    {
        const string PATH = "/fileservice/files";

        public static void Map(WebApplication app, Store store)
        {
            app.MapPost(PATH, async (HttpContext http) =>
            {
                if (store.Check(http.Request.Headers.Authorization) == null)
                {
                    return Program.TokenRefused();
                }
                string name = http.Request.Query["fileName"];
                string extn = http.Request.Query["extension"];
                if (string.IsNullOrEmpty(extn))
                {
                    extn = Path.GetExtension(name ?? "");
                }
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    await http.Request.Body.CopyToAsync(ms);
                    data = ms.ToArray();
                }
                string fileId = Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(extn) ? "" : (extn.StartsWith(".") ? extn : "." + extn));
                StoredFile f = store.PutFile(http.Request.Query["relPath"], fileId, string.IsNullOrEmpty(name) ? fileId : name, data);
                return Program.Json(new JObject { ["FileId"] = f.FileId, ["Name"] = f.Name });
            });

            app.MapGet(PATH, (HttpContext http) =>
            {
                if (store.Check(http.Request.Headers.Authorization) == null)
                {
                    return Program.TokenRefused();
                }
                string fileId = http.Request.Query["fileId"];
                StoredFile f = store.GetFile(http.Request.Query["relPath"], fileId);
                if (f == null)
                {
                    return NotFound(fileId);
                }
                return Results.File(f.Data, "application/octet-stream", f.Name);
            });

            app.MapDelete(PATH, (HttpContext http) =>
            {
                if (store.Check(http.Request.Headers.Authorization) == null)
                {
                    return Program.TokenRefused();
                }
                string fileId = http.Request.Query["fileId"];
                if (!store.DeleteFile(http.Request.Query["relPath"], fileId))
                {
                    return NotFound(fileId);
                }
                return Program.Json(new JObject { ["FileId"] = fileId });
            });
        }

        static IResult NotFound(string fileId)
        {
            return Program.Json(new JObject { ["error"] = "not_found", ["error_description"] = "No file " + fileId }, 404);
        }
    }
}
