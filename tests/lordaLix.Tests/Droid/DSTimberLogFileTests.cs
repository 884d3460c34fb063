/*
 * Checks, by reading the files on disk, that DSTimber's log calls end up in the application log
 * under internal storage and that the log rolls over to a single backup. Each test calls
 * TestDeviceContext.Install first, which sets a new application context and storage helper before
 * any path is resolved. Tests that change AppManager statics save them and restore them in finally
 * blocks, because the Droid collection shares those statics between tests.
 */
using System.IO;
using lordaLix.Droid;
using lordaLix.RT;
using Xunit;

namespace lordaLix.Tests.Droid
{
    /// <summary>
    /// DSTimber writes through RTLog to Library/application.txt under internal storage, and the
    /// file rolls over to application_BKP.txt once it is past AppManager.MAX_LOG_FILE_SIZE.
    /// </summary>
    [Collection("Droid")]
    public class DSTimberLogFileTests
    {
        /// <summary>
        /// Both paths are worked out again on each access, so they follow whichever storage helper
        /// the latest Install set.
        /// </summary>
        static string LogFile => Path.Combine(AppManager.StorageHelper.InternalStorage, "Library", "application.txt");
        static string BackupFile => Path.Combine(AppManager.StorageHelper.InternalStorage, "Library", "application_BKP.txt");

        [Fact]
        public void WarningGoesToTheApplicationLogWithItsSeverityTag()
        {
            TestDeviceContext.Install();

            // The Warn line is expected to have its [WRN] tag directly before the message, with
            // the category "Tests" not placed between them.
            new DSTimber().Log(LogSeverity.Warn, "Tests", "stock sync failed");

            string log = File.ReadAllText(LogFile);
            Assert.Contains("[WRN] stock sync failed", log);
        }

        [Fact]
        public void ExceptionLoggedAfterOneThatFailedIsStillWritten()
        {
            TestDeviceContext.Install();
            var timber = new DSTimber();

            // A null exception is logged first. The test expects the next exception to be written
            // anyway, with its message under a "Message :: " label.
            timber.Log(LogSeverity.Warn, "Tests", (System.Exception)null);
            timber.Log(LogSeverity.Warn, "Tests", new System.Exception("second failure"));

            Assert.Contains("Message :: second failure", File.ReadAllText(LogFile));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InfoIsWrittenOnlyWhileInfoLoggingIsOn(bool defLogInfo)
        {
            TestDeviceContext.Install();
            // DefLogInfo is a shared static, so its value is saved here and put back in finally
            // even if Log throws.
            bool saved = AppManager.DefLogInfo;
            try
            {
                AppManager.DefLogInfo = defLogInfo;
                new DSTimber().Log(LogSeverity.Info, "Tests:", "server list loaded");
            }
            finally
            {
                AppManager.DefLogInfo = saved;
            }

            // With info logging off the file may never be created, so the test checks that it
            // exists before reading it. The category "Tests:" is expected to sit directly before
            // the message.
            bool written = File.Exists(LogFile) && File.ReadAllText(LogFile).Contains("[INF] Tests:server list loaded");
            Assert.Equal(defLogInfo, written);
        }

        [Fact]
        public void LogPastTheSizeLimitRollsOverToOneBackup()
        {
            TestDeviceContext.Install();
            long saved = AppManager.MAX_LOG_FILE_SIZE;
            try
            {
                // Each 120-character filler is enough on its own to take the file past the
                // 100-byte limit. The first write leaves an oversized log but no backup yet. The
                // second write finds the log past the limit, moves it to the backup and starts a
                // fresh log holding "second". Then "third" moves that log over the older backup.
                AppManager.MAX_LOG_FILE_SIZE = 100;
                var timber = new DSTimber();
                string filler = new string('x', 120);

                timber.Log(LogSeverity.Warn, "Tests", "first " + filler);
                Assert.False(File.Exists(BackupFile));

                timber.Log(LogSeverity.Warn, "Tests", "second " + filler);
                Assert.Contains("first", File.ReadAllText(BackupFile));
                Assert.DoesNotContain("first", File.ReadAllText(LogFile));
                Assert.Contains("second", File.ReadAllText(LogFile));

                // A second rollover replaces the older backup.
                timber.Log(LogSeverity.Warn, "Tests", "third");
                Assert.DoesNotContain("first", File.ReadAllText(BackupFile));
                Assert.Contains("second", File.ReadAllText(BackupFile));
                Assert.Contains("third", File.ReadAllText(LogFile));
            }
            finally
            {
                // The limit is a shared static, so it is restored even when an assertion fails
                // partway through.
                AppManager.MAX_LOG_FILE_SIZE = saved;
            }
        }
    }
}
