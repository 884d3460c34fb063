/*
 * Checks where FileAccessHelper puts database and export files under internal storage, and whether
 * it creates them. Each test first installs a new test device context.
 */
using System.IO;
using lordaLix.Droid.Library;
using lordaLix.RT;
using Xunit;

namespace lordaLix.Tests.Droid
{
    /// <summary>
    /// FileAccessHelper keeps databases and exports in Databases/ under internal storage; a new
    /// database file is created empty and flagged for its schema.
    /// </summary>
    [Collection("Droid")]
    public class FileAccessHelperTests
    {
        [Fact]
        public void NewDatabaseIsCreatedOnceAndFlaggedForItsSchema()
        {
            TestDeviceContext.Install();
            string expected = Path.Combine(AppManager.StorageHelper.InternalStorage, "Databases", "System.db3");
            // bDBCreate is a shared static flag, saved here and restored in finally. It is reset
            // to false before each call so the test can tell whether that particular call set it.
            bool saved = AppManager.bDBCreate;
            try
            {
                AppManager.bDBCreate = false;
                Assert.Equal(expected, FileAccessHelper.GetLocalFilePath("System", "db3"));
                Assert.True(File.Exists(expected));
                Assert.True(AppManager.bDBCreate);

                // On the second call System.db3 already exists, so the same path comes back and
                // the flag is expected to stay false.
                AppManager.bDBCreate = false;
                Assert.Equal(expected, FileAccessHelper.GetLocalFilePath("System", "db3"));
                Assert.False(AppManager.bDBCreate);
            }
            finally
            {
                AppManager.bDBCreate = saved;
            }
        }

        [Fact]
        public void ExportPathIsBesideTheDatabasesAndLeftForTheExporterToWrite()
        {
            TestDeviceContext.Install();

            // For an export path the folder is expected to be created but not the file, which is
            // left for whoever writes the CSV.
            string path = FileAccessHelper.GetCSVFilePath("DBExport", "csv");

            Assert.Equal(Path.Combine(AppManager.StorageHelper.InternalStorage, "Databases", "DBExport.csv"), path);
            Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
            Assert.False(File.Exists(path));
        }
    }
}
