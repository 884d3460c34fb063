/*
 * Declares an asynchronous barcode scan that yields the scanned result as text.
 */
using System.Threading.Tasks;
namespace lordaLix.RT
{
    public interface IBarcodeHelper
    {
        Task<string> Scan();
    }
}
