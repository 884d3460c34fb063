/*
 * Supplies the logging, network and storage services that AppManager needs before RT code runs, as
 * one shared object registered through AppManager's setters. Logging calls are discarded, the
 * network always reports connectivity and bandwidth, and every storage location resolves to the
 * system temporary folder. Test classes call TestPlatform.Register in their constructors. The
 * assembly attribute makes those classes run one after another because the registered services and
 * AppManager's state are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using Xunit;

// AppManager and the database factories keep process-wide static state, so test classes must
// not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lordaLix.Tests.RT
{
    /// <summary>
    /// The platform services RT expects the app head to register, reduced to what the tests need.
    /// </summary>
    internal class TestPlatform : ITimber, INetworkConnection, IStoragePath
    {
        /// <summary>
        /// One instance backs all three interfaces, so Register hands the same object to each
        /// setter.
        /// </summary>
        public static readonly TestPlatform Instance = new TestPlatform();

        /// <summary>
        /// Test constructors call this before they set up AppManager's context, so RT code finds a
        /// logger, a network check and storage paths.
        /// </summary>
        public static void Register()
        {
            AppManager.SetTimber(Instance);
            AppManager.SetNetwork(Instance);
            AppManager.SetStorage(Instance);
        }

        public void Log(Exception ex) { }
        public void Log(string msg) { }
        public void Log(string tag, string msg) { }
        public void Log(LogSeverity severity, string msg) { }
        public void Log(LogSeverity severity, Exception ex) { }
        public void Log(LogSeverity severity, string msg, string tag = null) { }
        public void Log(LogSeverity severity, string msg, Exception ex) { }
        public void LogWithSnackBar(LogSeverity severity, string msg, Exception ex) { }
        public void LogStringWithSnackBar(string msg) { }
        public void LogStringWithSnackBar_Success(string msg) { }
        public void TrackError(Exception Ex, Dictionary<string, string> Dict = null) { }

        /// <summary>
        /// Both checks return true, so nothing in the tests sees the device as offline or on a slow
        /// link.
        /// </summary>
        public bool CheckConnectivity() => true;
        public bool CheckBandwidth() => true;

        /// <summary>
        /// Every location, public or private, internal or external, is the temporary folder; the
        /// type argument is ignored.
        /// </summary>
        public string ExternalPublicStorage(string type = null) => Path.GetTempPath();
        public string ExternalPrivateStorage(string type = null) => Path.GetTempPath();
        public string Externalstorage => Path.GetTempPath();
        public string InternalStorage => Path.GetTempPath();
        public string ExternalStoragePublicDirectory(string type = null) => Path.GetTempPath();
        public string GetBackupFolder() => Path.GetTempPath();
        public string GetAppFolder() => Path.GetTempPath();
        public void DeleteFile(string absoluteFilePath) => File.Delete(absoluteFilePath);
        public void CreateFolder(string absoluteFolderPath) => Directory.CreateDirectory(absoluteFolderPath);
        /// <summary>
        /// Does nothing, so a folder it is asked to clear keeps its files.
        /// </summary>
        public void ClearFolder(string absoluteFolderPath) { }
        public string ReadFile(string absoluteFilePath) => File.ReadAllText(absoluteFilePath);
        public bool FileExists(string absoluteFilePath) => File.Exists(absoluteFilePath);
        /// <summary>
        /// Creates or truncates the file to empty text and reports true; an I/O failure throws
        /// rather than returning false.
        /// </summary>
        public bool CreateFile(string absoluteFilePath) { File.WriteAllText(absoluteFilePath, ""); return true; }
    }
}
