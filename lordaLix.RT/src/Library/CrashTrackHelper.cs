/*
 * Keeps crash reports in a text log under the app's internal storage, with one backup file for
 * rotation. The static constructor builds the library folder and both log paths once. If the
 * storage location is missing, those paths stay empty strings. WriteCrashLog appends timestamped
 * reports and moves the log to the backup once it passes the size limit. The read methods return
 * raw bytes or null, and DeleteCrashLogFile removes both files. ReadCrashLog_BKP also folds the
 * current log into the backup, so afterwards only the backup remains.
 */
using System;
using System.Threading.Tasks;
using System.IO;

namespace lordaLix.RT.Library
{
    public class CrashTrackHelper
    {
        private CrashTrackHelper()
        {

        }
        private static byte[] CrashData = null;
        /// <summary>
        /// Size limit in bytes: 262,144 is 256 × 1024, or 256 KiB. The check runs before appending,
        /// so a log can grow past the limit by one report before the next write rotates it.
        /// </summary>
        private static long MAX_LOG_FILE_SIZE = 262144;
        static string docFolder = "", LogFilePath = "", LogFilePath_BKP="", libFolder="";
        private static readonly Object locker = new Object();

        static CrashTrackHelper()
        {
            try
            {
                // A null storage helper or storage path gives null here, and the check below then
                // leaves every path as an empty string.
                docFolder = AppManager.StorageHelper?.InternalStorage;
                if (!string.IsNullOrEmpty(docFolder))
                {
                    libFolder = Path.Combine(docFolder, "Library");
                    LogFilePath = Path.Combine(libFolder, "CrashLog.txt");
                    LogFilePath_BKP = Path.Combine(libFolder, "CrashLog_BKP.txt");
                }
            }
            catch(Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, ex);
            }
        }

        public async static Task WriteCrashLog(string crashreport) 
        {
            try
            {
                if (!string.IsNullOrEmpty(crashreport))
                {
                    // With an empty libFolder, CreateDirectory throws ArgumentException, which the
                    // catch below logs, so nothing is written.
                    if (!Directory.Exists(libFolder))
                    {
                        Directory.CreateDirectory(libFolder);
                    }


                    string currentLogFile = Path.Combine(libFolder, "CrashLog.txt");// path to log file

                    // A missing log is created empty first; File.Create returns an open stream,
                    // which is closed at once so the append below can open the file.
                    if (!File.Exists(LogFilePath))
                    {
                        File.Create(LogFilePath).Close();
                    }
                    else if (File.Exists(LogFilePath) && new System.IO.FileInfo(LogFilePath).Length > CrashTrackHelper.MAX_LOG_FILE_SIZE)
                    {
                        // Rotation example: a 300,000-byte log exceeds 262,144, so any earlier
                        // backup is deleted and the log is renamed to the backup, because
                        // File.Move fails when the target already exists.
                        if (File.Exists(LogFilePath_BKP))
                        {
                            File.Delete(LogFilePath_BKP);
                        }

                        File.Move(LogFilePath, LogFilePath_BKP);
                    }


                    // currentLogFile is the same path as LogFilePath. After a rotation that file
                    // is gone and AppendAllText creates it again, so the fresh log starts with
                    // this separator line stamped in local time.
                    File.AppendAllText(currentLogFile, "\n[" + DateTime.Now.ToString() + "]*************************************************************** \n" + crashreport);
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[CrashTrackHelper.WriteCrashLog] Exception" + ex);
            }
        }

        public static byte[] ReadCrashLog()
        {
                byte[] fileBytes = null;

                        // Returns null, not an empty array, when the log is missing, is zero bytes
                        // long, or cannot be read.
                        if (File.Exists(LogFilePath))
                        {
                            if (new System.IO.FileInfo(LogFilePath).Length > 0)
                            {
                                try
                                {
                                    fileBytes = File.ReadAllBytes(LogFilePath);//Read the exact file content
                                }
                                catch (Exception ex)
                                {
                                    AppManager.Timber.Log(LogSeverity.ERROR, "[CrashTrackHelper.ReadCrashLog] Exception" + ex);
                                }
                            }
                        }

                return fileBytes;
        }
        public static byte[] ReadCrashLog_BKP()
        {
                byte[] fileBytes = null;

                        if (File.Exists(LogFilePath_BKP))
                        {
                            // The current log is appended after the older backup content, which
                            // keeps entries in time order, and is then deleted; errors in this
                            // merge are not caught here and reach the caller.
                            if (File.Exists(LogFilePath))
                            {
                                File.AppendAllText(LogFilePath_BKP, File.ReadAllText(LogFilePath));
                                File.Delete(LogFilePath);
                            }

                            if (File.Exists(LogFilePath_BKP))
                            {
                                if (new System.IO.FileInfo(LogFilePath_BKP).Length > 0)
                                {
                                    try
                                    {
                                        fileBytes = File.ReadAllBytes(LogFilePath_BKP);//Read the exact file content
                                    }
                                    catch (Exception ex)
                                    {
                                        AppManager.Timber.Log(LogSeverity.ERROR, "[CrashTrackHelper.ReadCrashLog_BKP] Exception" + ex);
                                    }
                                }
                            }
                        }
                return fileBytes;
        }

        public static bool IsCrashLogFileExist()
        {
                        if (File.Exists(LogFilePath))
                        {
                            return true;
                        }
                return false;
        }

        public static bool IsCrashLog_BKPExist()
        {
                        if (File.Exists(LogFilePath_BKP))
                        {
                            return true;
                        }
                return false;
        }

        /// <summary>
        /// Each file is checked and deleted in turn; an exception on the first skips the second and
        /// is only logged.
        /// </summary>
        public static void DeleteCrashLogFile()
        {
            try
            {
                        if (File.Exists(LogFilePath))
                        {
                            File.Delete(LogFilePath);
                        }
                        if (File.Exists(LogFilePath_BKP))
                        {
                            File.Delete(LogFilePath_BKP);
                        }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[CrashTrackHelper.DeleteCrashLogFile] Exception" + ex);
            }
        }
    }
}
