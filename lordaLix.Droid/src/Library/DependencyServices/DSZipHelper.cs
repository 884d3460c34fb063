/*
 * Extracts a zip archive into a target directory using Java zip streams, copying each file entry
 * in 32 KB chunks. Every entry name goes through ResolveEntryPath, which builds the full output
 * path and throws if that path falls outside the target directory. DirChecker creates the parent
 * folders before each write. Failures are rethrown, so the method returns true or throws.
 */
using System;
using System.Threading.Tasks;

using lordaLix.RT;


[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DependencyServices.DSZipHelper))]
namespace lordaLix.Droid.Library.DependencyServices
{
    public class DSZipHelper : IZip
    {
        public async Task<bool> UnZip(string absoluteZipPath, string absoluteUnZipDir)
        {
            int size;

            try
            {
                System.IO.Stream stream = System.IO.File.OpenRead(absoluteZipPath);

                Java.Util.Zip.ZipInputStream zipInputStream = new Java.Util.Zip.ZipInputStream(stream);
                Java.Util.Zip.ZipEntry ze;

                // Reads through bis stop when the current entry ends, because ZipInputStream
                // reports end of stream separately for each entry.
                using (Java.IO.BufferedInputStream bis = new Java.IO.BufferedInputStream(new Android.Runtime.InputStreamInvoker(zipInputStream)))
                {
                    while ((ze = zipInputStream.NextEntry) != null)
                    {                        
                        if (ze.IsDirectory)
                        {
                            DirChecker(ze.Name, absoluteUnZipDir);
                        }
                        else
                        {
                            var outFilePath = ResolveEntryPath(absoluteUnZipDir, ze.Name);

                            DirChecker(ze.Name, absoluteUnZipDir);

                            if(System.IO.File.Exists(outFilePath))
                            {
                                // The existing file is deleted first because the FileStream below
                                // uses CreateNew, which throws if the file already exists.
                                System.IO.File.Delete(outFilePath);
                            }

                            byte[] buffer = new byte[32768];

                            using (System.IO.FileStream fileOutputStream = new System.IO.FileStream(outFilePath, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write))
                            {
                                using (Java.IO.BufferedOutputStream bos = new Java.IO.BufferedOutputStream(fileOutputStream))
                                {
                                    while ((size = await bis.ReadAsync(buffer, 0, buffer.Length)) > 0)
                                    {
                                        await bos.WriteAsync(buffer, 0, size);
                                    }

                                    bos.Flush();
                                }
                            }
                            buffer = null;
                            // Closes the current entry before NextEntry advances to the next one.
                            zipInputStream.CloseEntry();
                        }
                    }
                }

                zipInputStream.Close();

                return true;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates the parent folders of the entry's resolved path, so entry a/b/c.txt under /out
        /// creates /out/a/b. The resolved path itself is not created here.
        /// </summary>
        private void DirChecker(string dir, string absoluteUnZipDir)
        {
            Java.IO.File f = new Java.IO.File(ResolveEntryPath(absoluteUnZipDir, dir));

            if (!f.IsDirectory)
            {
                f.ParentFile.Mkdirs();
            }
        }

        private static string ResolveEntryPath(string absoluteUnZipDir, string entryName)
        {
            // A null or empty target falls back to the current directory.
            string baseDir = System.IO.Path.GetFullPath(string.IsNullOrEmpty(absoluteUnZipDir) ? "." : absoluteUnZipDir);
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, entryName));
            string separator = System.IO.Path.DirectorySeparatorChar.ToString();
            // The trailing separator makes the prefix test match whole folder names. With base
            // /data/out, the path /data/output/x fails the test while /data/out/x passes.
            string basePrefix = baseDir.EndsWith(separator) ? baseDir : baseDir + separator;

            // An entry ../x under /data/out resolves to /data/x, fails both tests and is rejected.
            // A path equal to the base itself is allowed.
            if (!fullPath.StartsWith(basePrefix, StringComparison.Ordinal) && !string.Equals(fullPath, baseDir, StringComparison.Ordinal))
            {
                throw new System.IO.IOException("Zip entry is outside the target directory: " + entryName);
            }

            return fullPath;
        }
    }
}
