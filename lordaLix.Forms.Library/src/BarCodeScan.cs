/*
 * Returns a scanned barcode string. When the app manager's GetLineaProScan flag is false, it
 * awaits the Scan method of the registered IBarcodeHelper platform service and returns that
 * result. Any exception is logged and turned into a null return, so callers must treat null as a
 * failed scan.
 */
using System;
using lordaLix.RT;
using Xamarin.Forms;
using System.Threading.Tasks;
using lordaLix.RT.Native.Utils;
using lordaLix.RT.Library;

namespace lordaLix.Forms.Library
{
    public static class BarCodeScan
    {
        public static async Task<string> Scan()
        {
            try
            {
                if (!AppManager.GetAppManager().GetLineaProScan())
                {
                  return  await DependencyService.Get<IBarcodeHelper>()?.Scan();
                }
                else
                {
                    string barCode = "";
                    if (string.IsNullOrEmpty(barCode))
                    {
                        AppManager.Timber?.Log(LogSeverity.Error, "Failed to get barcode");
                    }

                    return barCode;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, "[BarcodeScan.Scan] Exception ", ex);
                return null;
            }
        }

    }
}
