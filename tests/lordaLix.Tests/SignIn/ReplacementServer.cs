/*
 * Starts the built server DLL with dotnet as a child process and gives tests its base URL and its
 * logged request lines. The constructor finds the newest build and, when given an edit, copies and
 * edits its data folder. It then launches the process and blocks until the line carrying the
 * address appears, or 60 seconds pass. Every other output line is kept as a request line, under a
 * lock because output arrives on another thread. Dispose kills the process if it is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace lordaLix.Tests.SignIn
{
    /// <summary>
    /// The replacement server (stubs/Server, built with the tests through a build-only project reference) run as a
    /// process on a free loopback port (--port 0, read from its "listening on" line). It keeps the requests it logs.
    /// </summary>
    public sealed class ReplacementServer : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Filled by the output handler on a reader thread and read through Requests, so every
        /// access locks this list.
        /// </summary>
        readonly List<string> requests = new List<string>();

        public ReplacementServer() : this(null)
        {
        }

        /// <summary>A server on a copy of its data files changed by edit (file name, its JSON), with more arguments.</summary>
        public static ReplacementServer With(Action<string, JObject> edit, params string[] args) => new ReplacementServer(edit, args);

        /// <summary>
        /// With a null edit the server runs on its own data folder. Otherwise a new folder under
        /// the test output is built and passed with --data.
        /// </summary>
        ReplacementServer(Action<string, JObject> edit, params string[] args)
        {
            string dll = Dll();
            var arguments = new List<string> { dll, "--port", "0" };
            if (edit != null)
            {
                // A new GUID-named folder per server keeps each server's edited data apart from
                // any earlier one.
                string data = Path.Combine(AppContext.BaseDirectory, "server-data", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(data);
                foreach (string file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(dll), "data")))
                {
                    string target = Path.Combine(data, Path.GetFileName(file));
                    // Only top-level .json files go through edit, which gets the file name and the
                    // parsed object and changes it in place. Other top-level files are copied as
                    // they are.
                    if (file.EndsWith(".json"))
                    {
                        JObject json = JObject.Parse(File.ReadAllText(file));
                        edit(Path.GetFileName(file), json);
                        File.WriteAllText(target, json.ToString());
                    }
                    else
                        File.Copy(file, target);
                }
                // The files subfolder is copied recursively with its relative layout, because the
                // loop above lists top-level files only. That folder must exist, or GetFiles
                // throws.
                foreach (string file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(dll), "data", "files"), "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(data, "files", Path.GetRelativePath(Path.Combine(Path.GetDirectoryName(dll), "data", "files"), file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                arguments.AddRange(new[] { "--data", data });
            }
            // Extra arguments come last, after --port and any --data.
            arguments.AddRange(args);
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            // ArgumentList passes each item as one argument, so paths containing spaces need no
            // quoting.
            foreach (string a in arguments)
                start.ArgumentList.Add(a);
            var listening = new ManualResetEventSlim();
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (s, e) =>
            {
                // A null line marks the end of the output stream.
                if (e.Data == null)
                    return;
                int at = e.Data.IndexOf("listening on ", StringComparison.Ordinal);
                // Only the first line containing the marker sets BaseUrl, taking the text after
                // the marker up to the next space. For example, "listening on X more" yields X.
                // Later lines, including repeats of the marker, go to the request list.
                if (at >= 0 && BaseUrl == null)
                {
                    BaseUrl = e.Data.Substring(at + "listening on ".Length).Split(' ')[0];
                    listening.Set();
                }
                else
                    lock (requests)
                        requests.Add(e.Data);
            };
            // Error output is read and discarded, so a full error pipe cannot stall the child.
            process.ErrorDataReceived += (s, e) => { };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // If the marker never appears, the process is killed and the exception names the full
            // command.
            if (!listening.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new InvalidOperationException("The replacement server did not start: dotnet " + string.Join(" ", arguments));
            }
        }

        /// <summary>The server's address, e.g. http://127.0.0.1:PORT.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>The requests the server answered so far ("GET /path?query -> status").</summary>
        public List<string> Requests
        {
            // Returns a copy taken under the lock, so callers can enumerate it while the server
            // keeps logging.
            get
            {
                lock (requests)
                    return requests.ToList();
            }
        }

        /// <summary>The built server: stubs/Server/bin/(configuration)/net10.0/lordaLix.Server.dll, the newest build.</summary>
        static string Dll()
        {
            // Walks up from the test output folder to the first ancestor that has the server's bin
            // folder. Among the builds found there, the most recently written DLL wins.
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string bin = Path.Combine(dir.FullName, "stubs", "Server", "bin");
                if (Directory.Exists(bin))
                {
                    string dll = Directory.GetFiles(bin, "lordaLix.Server.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
                    if (dll != null)
                        return dll;
                }
            }
            throw new FileNotFoundException("lordaLix.Server.dll was not built under stubs/Server/bin");
        }

        public void Dispose()
        {
            try
            {
                // HasExited and Kill throw InvalidOperationException when no process is
                // associated. That is swallowed so the handle is still released. The wait after
                // Kill is capped at 10 seconds.
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }
}
