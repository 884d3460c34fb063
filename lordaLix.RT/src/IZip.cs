/*
 * Declares asynchronous extraction of a zip file to a directory, both given as absolute paths,
 * reporting success.
 */
using System.Threading.Tasks;

namespace lordaLix.RT
{
    public interface IZip
    {
        Task<bool> UnZip(string absoluteZipPath, string absoluteUnZipDir);
    }
}
