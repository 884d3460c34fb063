namespace lordaLix.RT.Library.Models
{
    /// <summary>
    /// The file the user picked for upload (storage access framework): its name, extension
    /// (without the dot) and MIME type.
    /// </summary>
    public class SAF_helper
    {
        public string FileName { get; set; }
        public string FileExtention { get; set; }
        public string MimeType { get; set; }

        public void clear()
        {
            FileName = null;
            FileExtention = null;
            MimeType = null;
        }
    }

    /// <summary>
    /// A mail to send: recipients, copy recipients, subject and body.
    /// </summary>
    public class Mail_VM
    {
        public string[] To { get; set; }
        public string[] Cc { get; set; }
        public string Sub { get; set; }
        public string body { get; set; }
    }
}
