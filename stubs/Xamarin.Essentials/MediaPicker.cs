// Stand-in for Xamarin.Essentials: MediaPicker and FileResult. The stand-in device's camera and gallery hold one
// picture, the file named by the environment variable LORDALIX_PHOTO; without it (or when the file is missing)
// the device has no camera and every pick ends as if the user had backed out (null).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; set; }
        public string ContentType { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        static string PhotoSource
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("LORDALIX_PHOTO");
                return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
            }
        }

        public static bool IsCaptureSupported => PhotoSource != null;

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Take());

        /// <summary>A copy of the device's picture in the cache folder, as a capture leaves one there.</summary>
        static FileResult Take()
        {
            string source = PhotoSource;
            if (source == null)
                return null;
            string copy = Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString("N") + Path.GetExtension(source));
            File.Copy(source, copy);
            return new FileResult(copy) { ContentType = ContentTypeOf(copy) };
        }

        static string ContentTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }
    }
}
