using System.IO;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Interface to handle signature. 
    /// </summary>
    public interface IGetSignature
    {
        /// <summary>
        /// Returns the captured signature image as a stream.
        /// </summary>
        MemoryStream GetSignImg();
    }
}
