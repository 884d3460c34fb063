/*
 * Resolves and creates app storage directories, and wraps basic file and folder operations for
 * shared code. The directory getters call Mkdirs before returning, so each returned path exists.
 * InternalStorage is the base for the backup and app folders. The file helpers mostly log and
 * swallow exceptions, so callers see a no-op, false or null instead of an error.
 */
using System;
using System.IO;
using Android.Content;
using Android.OS;

using lordaLix.RT;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DependencyServices.DSStoragePath))]
namespace lordaLix.Droid.Library.DependencyServices
{
    public class DSStoragePath : IStoragePath
    {
        /// <summary>
        /// Uses Context.GetDir, which gives an app-private directory named from type.
        /// InternalStorage calls this with a null type.
        /// </summary>
        public string ExternalPrivateStorage(string type = null)
        {
            var path = Android.App.Application.Context.GetDir(type, FileCreationMode.Private);

            path.Mkdirs();
            return path.AbsolutePath;
        }

        /// <summary>
        /// Uses the app-specific directory on external storage from GetExternalFilesDir. A null
        /// type, as used by Externalstorage, gives the root of that directory.
        /// </summary>
        public string ExternalPublicStorage(string type = null)
        {
            var path = Android.App.Application.Context.GetExternalFilesDir(type);

            path.Mkdirs();
            return path.AbsolutePath;
        }

        /// <summary>
        /// Always resolves the shared public Downloads directory.
        /// </summary>
        public string ExternalStoragePublicDirectory(string type= null)
        {
            var path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);

            path.Mkdirs();
            return path.AbsolutePath;
        }

        public string InternalStorage
        {
            get
            {

                return ExternalPrivateStorage();
            }
        }

        public string Externalstorage
        {
            get
            {

                return ExternalPublicStorage();
            }
        }

        public string GetBackupFolder()
        {
            var path = new Java.IO.File(System.IO.Path.Combine(InternalStorage, "Backup"));

            path.Mkdirs();

            return path.AbsolutePath;
        }

        public string GetAppFolder()
        {
            // Dereferences AppManager.SelectedServer, so a server must be selected first. The
            // result is InternalStorage/Apps/ followed by that server's app_folder.
            var path = new Java.IO.File(System.IO.Path.Combine(InternalStorage, "Apps", AppManager.SelectedServer.app_folder));

            path.Mkdirs();

            return path.AbsolutePath;
        }

        public void DeleteFile(string absoluteFilePath)
        {
            try
            {
                if (System.IO.File.Exists(absoluteFilePath))
                {
                    System.IO.File.Delete(absoluteFilePath);
                }
            }
            catch (Exception)
            {
                AppManager.Timber.Log(LogSeverity.debug, "StorageHepler DeleteFile: Exception =" + absoluteFilePath);
            }
        }

        public void CreateFolder(string absoluteFolderPath)
        {
            try
            {
                if (!System.IO.Directory.Exists(absoluteFolderPath))
                {
                    System.IO.Directory.CreateDirectory(absoluteFolderPath);
                }
            }
            catch (Exception)
            {
                AppManager.Timber.Log(LogSeverity.debug, "StorageHepler DeleteFolder: Exception =" + absoluteFolderPath);
            }
        }

        /// <summary>
        /// Deletes only files directly inside the folder, not subfolders. A file that fails to
        /// delete is skipped so the rest are still removed. A missing folder makes GetFiles throw,
        /// which is logged.
        /// </summary>
        public void ClearFolder(string absoluteFolderPath)
        {   
            try
            {
                DirectoryInfo directory = new DirectoryInfo(absoluteFolderPath);
                
                foreach (FileInfo file in directory.GetFiles())
                    try { file.Delete(); }
                    catch (Exception) { }
            }
            catch (Exception)
            {
                AppManager.Timber.Log(LogSeverity.debug, "StorageHepler DeleteFolder: Exception =" + absoluteFolderPath);
            }
        }

        /// <summary>
        /// Returns null, not an empty string, when the file does not exist.
        /// </summary>
        public string ReadFile(string absoluteFilePath)
        {
            if (System.IO.File.Exists(absoluteFilePath))
            {
                return System.IO.File.ReadAllText(absoluteFilePath);
            }

            return null;
        }

        public bool FileExists(string absoluteFilePath)
        {
            return System.IO.File.Exists(absoluteFilePath);
        }

        public bool CreateFile(string absoluteFilePath)
        {
            try
            {
                if (!FileExists(absoluteFilePath))
                {
                    // Everything before the last slash is taken as the folder, so /a/b/c.txt gives
                    // /a/b. A path with no slash makes Substring throw, and the method then
                    // returns false.
                    var folderpath = absoluteFilePath.Substring(0, absoluteFilePath.ToString().LastIndexOf("/"));

                    if (!Directory.Exists(folderpath))
                    {
                        Directory.CreateDirectory(folderpath);
                    }

                    // Dispose releases the handle that Create opens, so later opens of the file
                    // are not blocked.
                    System.IO.File.Create(absoluteFilePath).Dispose();
                    return true;
                }
                else
                {
                    // An existing file counts as success and is left unchanged.
                    return true;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log("StorageHelper: CreaeFile :" + absoluteFilePath.ToString() + ex.Message);
                return false;
            }
        }
    }
}
