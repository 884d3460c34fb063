/*
 * Declares file-system helpers: path lookups for external public, external private, internal,
 * backup and app locations, where the type argument is optional, and create, read, exists, clear
 * and delete operations that take absolute paths.
 */
using System;

namespace lordaLix.RT
{
    public interface IStoragePath
    {
        String ExternalPublicStorage(string type = null);
        String ExternalPrivateStorage(string type = null);
        String Externalstorage { get; }
        String InternalStorage { get; }
        String ExternalStoragePublicDirectory(string type = null);
        String GetBackupFolder();
        String GetAppFolder();
        void DeleteFile(String absoluteFilePath);
        void CreateFolder(String absoluteFolderPath);
        void ClearFolder(String absoluteFolderPath);
        String ReadFile(String absoluteFilePath);
        Boolean FileExists(String absoluteFilePath);
        Boolean CreateFile(String absoluteFilePath);
    }
}
