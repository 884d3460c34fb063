/*
 * Empties the process temp directory by deleting it recursively and recreating it at the same
 * path. Failures are logged at debug level and swallowed.
 */
using System;
using lordaLix.RT;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DependencyServices.DSClearcache))]
namespace lordaLix.Droid.Library.DependencyServices
{
    public class DSClearcache : IClearcache
    {
        public void clearcache()
        {
            try
            {
                string cachepath = System.IO.Path.GetTempPath();
                System.Console.WriteLine("[DSClearCache]Cachepath:" + cachepath);
                if (System.IO.Directory.Exists(cachepath))
                {
                    System.IO.Directory.Delete(cachepath, true);
                }
                // A separate check, rather than an else, recreates the folder both after deletion
                // and when it never existed.
                if (System.IO.Directory.Exists(cachepath) == false)
                {
                    System.IO.Directory.CreateDirectory(cachepath);
                }
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.debug, "[DSClearcache][clearcache]" + ex.Message);
            }
        }
    }
}
