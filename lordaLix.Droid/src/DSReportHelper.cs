/*
 * Writes report bytes into a temp folder, empties that folder, and sends a file to other apps
 * through a chooser. The static libFolder_CF is the state the methods share: CreateFile and
 * downloadReportPDF each set it, and DeleteFile empties whichever folder was set last. Before
 * either of them runs it is empty, so DeleteFile does nothing. Share_View turns a file path into a
 * content Uri from the file provider before handing it to the chooser.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using System;
using System.Net;
using Xamarin.Essentials;
using Xamarin.Forms;
using Android.Graphics;
using System.IO;
using IOPath = System.IO.Path;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.DSReportHelper))]
namespace lordaLix.Droid
{
    public class DSReportHelper : IReportAccessHelper
    {
        /// <summary>
        /// Holds the last folder set by CreateFile or downloadReportPDF. When it is empty,
        /// Directory.Exists returns false and DeleteFile skips its work.
        /// </summary>
        private static string libFolder_CF = string.Empty;

        public string CreateFile(string filename, byte[] data)
        {
            try
            {
                // The check uses the name as passed in. Only when no such file exists is the data
                // written under Personal/Doc/Temp, and the combined path is returned; for example
                // "r.pdf" becomes "<Personal>/Doc/Temp/r.pdf". When the file exists, nothing is
                // written and the name comes back unchanged.
                if (!File.Exists(filename))
                {
                    libFolder_CF = IOPath.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Doc", "Temp");

                    if (!Directory.Exists(libFolder_CF))
                    {
                        Directory.CreateDirectory(libFolder_CF);
                    }

                    filename = IOPath.Combine(libFolder_CF, filename);
                    // WriteAllBytes replaces any file of the same name already in the temp folder.
                    File.WriteAllBytes(filename, data);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return filename;
        }

        /// <summary>
        /// Keeps the folder itself but removes its files, and removes its subfolders recursively.
        /// </summary>
        public void DeleteFile()
        {
            try
            {
                if (Directory.Exists(libFolder_CF))
                {
                    DirectoryInfo _tempDirectory = new DirectoryInfo(libFolder_CF);

                    foreach (System.IO.FileInfo file in _tempDirectory.GetFiles())
                        file.Delete();
                    foreach (System.IO.DirectoryInfo subDirectory in _tempDirectory.GetDirectories())
                        subDirectory.Delete(true);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async void downloadReportPDF(string nsUrl)
        {
            // Repoints the shared folder to Doc/Temp under external public storage, so a later
            // DeleteFile empties this folder instead.
            libFolder_CF = IOPath.Combine(DependencyService.Get<IStoragePath>().ExternalPublicStorage(), "Doc", "Temp");
            if (!Directory.Exists(libFolder_CF))
            {
                Directory.CreateDirectory(libFolder_CF);
            }

            try
            {
                WebClient webClient = new WebClient();
            }
            catch (WebException e)
            {
                throw e;
            }
        }

        public void Share_View(string message = default(string), string filePath = default(string), string type = "*/*")
        {
            try
            {
                Intent intent = new Intent();

                if (!string.IsNullOrEmpty(filePath))
                {
                    // A file Uri may not leave the app (Android 7+); the file provider grants it.
                    Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, "com.norvano.droid.unify.fileprovider", new Java.IO.File(filePath));
                    // Each SetAction replaces the previous one, so the intent goes out as
                    // ActionSend.
                    intent.SetAction(Intent.ActionView);
                    intent.SetAction(Intent.ActionSend);
                    intent.SetType(type);
                    intent.PutExtra(Intent.ExtraStream, uri);
                    // Lets the app picked in the chooser read the provider Uri.
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    intent.AddFlags(ActivityFlags.NewTask);
                }

                // The message is the chooser title. With no filePath, the intent carries no
                // action, type or stream.
                Platform.CurrentActivity.StartActivity(Intent.CreateChooser(intent, message));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[DSReportHelper.Share_VIew] Exception ", ex);
                throw ex;
            }
        }
    }

}
