// Stand-in for Xamarin.Essentials: FileSystem (the one app-data folder that the stand-ins keep their files in).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string appDataDirectory;

        /// <summary>
        /// The app-data folder: the value set here, else the environment variable LORDALIX_DATA, else a folder
        /// "lordaLix" under the system temp folder. Created on first use. The host or a test may set it.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                string dir = appDataDirectory;
                if (string.IsNullOrEmpty(dir))
                    dir = Environment.GetEnvironmentVariable("LORDALIX_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "lordaLix");
                Directory.CreateDirectory(dir);
                return dir;
            }
            set => appDataDirectory = value;
        }

        /// <summary>The cache folder, "cache" under the app-data folder.</summary>
        public static string CacheDirectory
        {
            get
            {
                string dir = Path.Combine(AppDataDirectory, "cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
