using System;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to belleNo to handle reports and its download to view and share.
    /// </summary>
    public interface IReportAccessHelper
    {
        /// <summary>
        /// To download the report as a pdf file using the reports url
        /// </summary>
        /// <param name="url">url of the particular file to be downloaded.</param>
        void downloadReportPDF(string url);

        /// <summary>
        /// To share or view a file along with a message.
        /// </summary>
        /// <param name="message">To share message along with the file</param>
        /// <param name="filePath">Path of the file</param>
        /// <param name="type">Type of file to be shared</param>
        void Share_View(string message = null, string filePath = null, string type = "*/*");

        /// <summary>
        /// To create a file on device.
        /// </summary>
        /// <param name="filename">name of the file to be created.</param>
        /// <param name="data">Content of the file.</param>
        /// <returns></returns>
        String CreateFile(string filename, byte[] data);

        /// <summary>
        /// To delete a file
        /// </summary>
        void DeleteFile();
    }
}
