/*
 * Declares a scan that reads a barcode from the given URI into Barcodedata.
 */
using System.Threading.Tasks;
using lordaLix.RT.Library;
namespace lordaLix.RT
{
    public interface IBarcodeHelperVision
    {
        Task<Barcodedata> barcodescanner(string uri);
    }

}
