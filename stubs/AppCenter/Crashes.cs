// Stand-in for Microsoft.AppCenter.Crashes: once started, an exception that reaches the main thread unhandled is
// written as a crash report under the app's files folder (files/error, as the SDK keeps them); the next start reads
// it as the last session's crash and removes it. There is no App Center service here, so nothing is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public class ErrorReport
    {
        public string Id { get; set; }
        public DateTimeOffset AppStartTime { get; set; }
        public DateTimeOffset AppErrorTime { get; set; }
        public string StackTrace { get; set; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { FileName = fileName, ContentType = "text/plain", Data = Encoding.UTF8.GetBytes(text ?? string.Empty) };
    }

    public class Crashes
    {
        static bool watching;
        static DateTimeOffset startTime;
        static ErrorReport lastSession;

        /// <summary>Asked for attachments when a crash report is sent; none is ever sent here.</summary>
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        static string Folder => Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "error");

        /// <summary>At AppCenter.Start: takes the report a crash of the previous run left, and watches this run.</summary>
        internal static void Start()
        {
            startTime = DateTimeOffset.Now;
            lastSession = null;
            if (Directory.Exists(Folder))
            {
                foreach (string file in Directory.GetFiles(Folder, "*.json").OrderBy(File.GetLastWriteTimeUtc))
                {
                    lastSession = JsonSerializer.Deserialize<ErrorReport>(File.ReadAllText(file));
                    File.Delete(file);
                }
            }
            if (!watching)
            {
                watching = true;
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (s, e) => Write(e.Exception);
            }
        }

        static void Write(Exception exception)
        {
            var report = new ErrorReport { Id = Guid.NewGuid().ToString(), AppStartTime = startTime, AppErrorTime = DateTimeOffset.Now, StackTrace = exception?.ToString() };
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, report.Id + ".json"), JsonSerializer.Serialize(report));
        }

        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(lastSession != null);

        public static Task<ErrorReport> GetLastSessionCrashReportAsync() => Task.FromResult(lastSession);

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
        }
    }
}
