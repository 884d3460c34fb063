using System;
using System.IO;

namespace lordaLix.RT.Native.Distribution
{
    /// <summary>
    /// The application log that DSTimber writes: Library/application.txt under internal storage
    /// (the file DSActivityHelper's "OPEN_LOG_FILE" intent opens), one entry per call, stamped with
    /// the time and the three-letter AppManager.Log_Severity tag DSTimber sets before each write.
    /// When the file has grown past AppManager.MAX_LOG_FILE_SIZE it becomes application_BKP.txt,
    /// replacing an older backup, and a new file is started.
    /// </summary>
    public static class RTLog
    {
        private static readonly Object locker = new Object();

        public static void WriteToLog(string message)
        {
            try
            {
                string docFolder = AppManager.StorageHelper?.InternalStorage;
                // Without internal storage nothing is written.
                if (string.IsNullOrEmpty(docFolder))
                {
                    return;
                }
                string libFolder = Path.Combine(docFolder, "Library");
                string LogFilePath = Path.Combine(libFolder, "application.txt");
                string LogFilePath_BKP = Path.Combine(libFolder, "application_BKP.txt");

                lock (locker)
                {
                    if (!Directory.Exists(libFolder))
                    {
                        Directory.CreateDirectory(libFolder);
                    }

                    // The size is checked before appending, so the live file can pass the limit by
                    // one entry before it rolls over.
                    if (File.Exists(LogFilePath) && new FileInfo(LogFilePath).Length > AppManager.MAX_LOG_FILE_SIZE)
                    {
                        if (File.Exists(LogFilePath_BKP))
                        {
                            File.Delete(LogFilePath_BKP);
                        }
                        File.Move(LogFilePath, LogFilePath_BKP);
                    }

                    File.AppendAllText(LogFilePath, "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "][" + AppManager.Log_Severity + "] " + message + "\n");
                }
            }
            catch (Exception ex)
            {
                // Logging must never throw into the caller; the failure goes to the console only,
                // as writing it to this log could fail again.
                Console.WriteLine("[RTLog.WriteToLog] Exception " + ex.Message);
            }
        }
    }
}
