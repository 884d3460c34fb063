/*
 * Builds paths for database and export files under a Databases folder in internal storage,
 * creating the folder on demand. When a database is first requested, it also creates an empty
 * SQLite file.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using System.IO;
using lordaLix.Droid.Library.DependencyServices;

namespace lordaLix.Droid.Library
{
    public class FileAccessHelper
    {
        public static string GetLocalFilePath(string filename, string ext)
        {
            try
            {
                // A new DSStoragePath is created on each call to resolve the internal storage
                // root.
                DSStoragePath storagePath = new DSStoragePath();
                string folderPath = Path.Combine(storagePath.InternalStorage, "Databases");
                var dbPath = Path.Combine(folderPath, filename + "." + ext);

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // A missing database file is created empty and AppManager.bDBCreate is set, so
                // other code can tell a new database from an existing one; nothing here resets it.
                if (!File.Exists(dbPath))
                {
                    SqliteConnection.CreateFile(dbPath);
                    lordaLix.RT.AppManager.bDBCreate = true;
                }
                return dbPath;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the path of Databases/filename.ext under internal storage for an export file,
        /// creating the folder when absent; the file itself is written by the exporter.
        /// </summary>
        public static string GetCSVFilePath(string filename, string ext)
        {
            try
            {
                DSStoragePath storagePath = new DSStoragePath();
                string folderPath = Path.Combine(storagePath.InternalStorage, "Databases");

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                return Path.Combine(folderPath, filename + "." + ext);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the whole read stream into the write stream and closes both, so callers must not
        /// use either stream afterwards.
        /// </summary>
        private static void CopyDatabaseIfNotExists(Stream readStream, Stream writeStream)
        {
            readStream.CopyTo(writeStream);
            readStream.Close();
            writeStream.Close();
        }

        public static string GetDirectoryName(string filePath)
        {
            string Directoryname = string.Empty;
            try
            {
                // Null or empty input returns an empty string without calling
                // Path.GetDirectoryName.
                if (!string.IsNullOrEmpty(filePath))
                {
                    Directoryname = Path.GetDirectoryName(filePath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Directoryname;
        }
    }
}
