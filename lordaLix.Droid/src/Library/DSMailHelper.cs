/*
 * Provides the Android mail and share actions behind IMailController, and registers them with the
 * Xamarin.Forms DependencyService. SendMail builds a mailto intent from a Mail_VM and opens the
 * system chooser. Share sends a file path to other apps as a FileProvider content URI, with an
 * optional subject and body. Init and the setter-style members do nothing, so callers must pass
 * every value through the method arguments. Both methods log their errors and swallow them, so
 * callers never see a failure.
 */
using System;
using Android.Content;
using Java.IO;
using lordaLix.RT;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Native.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(lordaLix.Droid.Library.DSMailHelper))]
namespace lordaLix.Droid.Library
{
    public class DSMailHelper : IMailController
    {
        /// <summary>
        /// Holds the Mail_VM from the most recent SendMail call; each call overwrites it.
        /// </summary>
        Mail_VM mail = new Mail_VM();

        public DSMailHelper()
        {
        }

        public void Init()
        {

        }


        public bool CanSendEmail()
        {
            // Always true, so while this class is the resolved implementation, the check in
            // SendMail always passes.
            return true;
        }

        public void SetRecepients(string[] recepients)
        {
        }

        public void SetMessage(string msg)
        {
        }

        public void SetSubject(string subject)
        {
        }

        public void AttachFile(string filePath, string fileName, string extn)
        {
        }

        public System.Threading.Tasks.Task SendMail(Mail_VM options)
        {
            try
            {
                mail = options;
                Intent intent = new Intent();
                // Calls whichever IMailController the DependencyService resolves, not this
                // instance directly.
                if (DependencyService.Get<IMailController>().CanSendEmail())
                {
                    intent.SetAction(Intent.ActionSendto);
                    intent.SetType("*/*");
                    // ActionSendto with a mailto: URI limits the chooser to apps that handle
                    // email.
                    intent.SetData(Android.Net.Uri.Parse("mailto:"));
                    if (mail.To != null)
                    {
                        intent.PutExtra(Intent.ExtraEmail, mail.To);
                    }
                    else
                    {
                        // A null To throws before any chooser opens; the catch below logs it, and
                        // the caller still gets a completed task.
                        throw new Exception(" Recepient Cannot be Empty!! ");
                    }
                    intent.PutExtra(Intent.ExtraCc, mail.Cc);
                    intent.PutExtra(Intent.ExtraSubject, mail.Sub);
                    intent.PutExtra(Intent.ExtraText, mail.body);
                    // NewTask with ClearTask starts the chosen app in a fresh task, clearing any
                    // existing task for it.
                    intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                }
                else
                {
                    AppManager.Timber.Log(LogSeverity.Info, "Email Feature Not Supported!");
                    throw new Exception("Email Feature Not Supported");
                }

                Platform.CurrentActivity.StartActivity(Intent.CreateChooser(intent, "Share with"));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[MailPLugin.SendSMS] Exception ", ex);
            }

            // The task is already complete when returned; it only means the chooser was started,
            // not that mail was sent.
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void Share(Mail_VM message = null, string filePath = null)
        {
            try
            {
                Intent shareIntent = new Intent();

                if (!string.IsNullOrEmpty(filePath))
                {
                    Android.Net.Uri uri = null;

                    Java.IO.File file = new Java.IO.File(filePath);

                    uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, "com.norvano.droid.unify.fileprovider", file);

                    shareIntent.SetAction(Intent.ActionSend);
                    shareIntent.SetType("*/*");
                    shareIntent.PutExtra(Intent.ExtraStream, uri);
                    shareIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                    // Lets the receiving app read the content URI without file-system access.
                    shareIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

                    // Subject and body are attached only together with a file.
                    if (message != null)
                    {
                        shareIntent.PutExtra(Intent.ExtraSubject, message.Sub);
                        shareIntent.PutExtra(Intent.ExtraText, message.body);
                    }
                }

                Platform.CurrentActivity.StartActivity(Intent.CreateChooser(shareIntent, "Share With"));
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.Error, "[DSMailHelper.Share] Exception ", ex);
            }
        }

    }
}
