using lordaLix.RT.Library.Models;
using System.Threading.Tasks;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle emails
    /// </summary>
    public interface IMailController
    {
        /// <summary>
        /// To set initial basic configuration. 
        /// </summary>
        void Init();

        /// <summary>
        /// To check if device capable or set with email application.
        /// </summary>
        /// <returns></returns>
        bool CanSendEmail();

        /// <summary>
        /// To set recepients like an array with string email ids.
        /// </summary>
        /// <param name="recepients">email ids to whom needs to reach</param>
        void SetRecepients(string[] recepients);

        /// <summary>
        /// To set message that needs to be fulfilled while sending email.
        /// </summary>
        /// <param name="msg"> message that should be displayed at the bottom of email </param>
        void SetMessage(string msg);
        /// <summary>
        /// To set subject for the email.
        /// </summary>
        /// <param name="subject"> subject for the mail without directly registering it.</param>
        void SetSubject(string subject);

        /// <summary>
        /// To attach files to mail.
        /// </summary>
        /// <param name="filePath"> files shared by the from the url.</param>
        /// <param name="fileName">files shared by the from the name of the file.</param>
        /// <param name="extn">Extension of the file</param>
        void AttachFile(string filePath, string fileName, string extn);

        /// <summary>
        /// To send mail using the in-built email application configured with the device.
        /// </summary>
        /// <param name="options"> object model of type Mail_VM </param>
        /// <returns></returns>
        Task SendMail(Mail_VM options);

        /// <summary>
        /// To share the mail as to the selected social media applications.
        /// </summary>
        /// <param name="message">Mail object model of type Mail_VM</param>
        /// <param name="file">file shared</param>
        void Share(Mail_VM message, string file);
    }
}
