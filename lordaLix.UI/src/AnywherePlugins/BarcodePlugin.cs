/*
 * Shows a modal barcode scanner when the hosting page asks for one, then closes it and sends the
 * read value back under the request's callback id. Scan stores the request in plugin and the
 * detail page's navigation in BarcodeNavigation, and the two result handlers read both fields
 * later, so Scan must run before either handler fires. AppManager.ScanType picks the scanner. "GV"
 * pushes a livecam page that reports plain text to BarcodeScanner_ScanResult. "Zxing" pushes a
 * ZXingScannerPage that reports to ScannerPage_OnScanResult, which wraps the value in a small JSON
 * object. Exceptions are reported as an ERROR result for the same callback.
 */
using System;
using lordaLix.RT.Library;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using Newtonsoft.Json;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace lordaLix.UI.AnywherePlugins
{
    public class BarcodePlugin : PluginBase
    {
        /// <summary>
        /// Holds the request from the latest Scan call. Its header's CallbackId addresses every
        /// result this instance dispatches, so a second Scan changes where a still-pending result
        /// is sent.
        /// </summary>
        public PluginRequest plugin;
        /// <summary>
        /// Navigation of the detail page the scanner was pushed onto; the handlers pop the modal
        /// scanner from it.
        /// </summary>
        Xamarin.Forms.INavigation BarcodeNavigation;
        /// <summary>
        /// The current ZXing page. The first result handled clears it, so further results from that
        /// page are dropped.
        /// </summary>
        ZXingScannerPage scannerPage;

        /// <summary>
        /// Barcode Result Processing for Video Scan
        /// </summary>
        /// <param name="e">The event parameter.</param>
        /// <param name="data">Data.</param>
        public virtual void BarcodeScanner_ScanResult(EventArgs e, string data)
        {
            try
            {
                // PopModalAsync is not awaited, so the result is dispatched while the scanner page
                // is still closing.
                if (BarcodeNavigation != null)
                    BarcodeNavigation.PopModalAsync();
                // Non-empty text is sent unchanged as the OK payload; null or empty text becomes
                // an ERROR carrying "No Result".
                if (!string.IsNullOrEmpty(data))
                {
                    DispatchPluginResult(new PluginResult(plugin.hdr.CallbackId, PluginResult.Status.OK, data));
                }
                else
                {
                    DispatchPluginResult(new PluginResult(plugin.hdr.CallbackId, PluginResult.Status.ERROR, "No Result"));
                }

            }
            catch (Exception ex)
            {
                base.DispatchPluginResult(new PluginResult(plugin.hdr.CallbackId, PluginResult.Status.ERROR, ex));
            }
        }

        /// <summary>
        /// Method For Scanning Barcodes
        /// </summary>
        /// <param name="requestData">Request data.</param>
        public async void Scan(PluginRequest requestData)
        {
            try
            {
                VWCameraScanView cameraScanView = new VWCameraScanView();
                // Stored before any page is shown, because both result handlers take the callback
                // id from this field.
                plugin = requestData;
                // Only a MasterDetailPage root is handled. With any other root, or a ScanType
                // other than "GV" or "Zxing", no scanner is pushed and no result is dispatched.
                if (Xamarin.Forms.Application.Current.MainPage is MasterDetailPage)
                {
                    if (lordaLix.RT.AppManager.ScanType.Equals("GV"))
                    {
                        (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).IsPresented = false;
                        // The side menu is closed first. The scanner is pushed only when the
                        // detail page is a VWWebPage.
                        Xamarin.Forms.Page page = (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).Detail;
                        if (page is VWWebPage)
                        {
                            cameraScanView.SetScanType("Barcode");
                            var barcodeScanner = new livecam();
                            // Results from livecam arrive as plain strings through
                            // BarcodeScanner_ScanResult.
                            barcodeScanner.ScanResult += BarcodeScanner_ScanResult;
                            BarcodeNavigation = (page as VWWebPage).Navigation;
                            await BarcodeNavigation.PushModalAsync(barcodeScanner);
                        }
                    }
                    else if (lordaLix.RT.AppManager.ScanType.Equals("Zxing"))
                    {

                        Xamarin.Forms.Page page = (Application.Current.MainPage as MasterDetailPage).Detail;
                        scannerPage = new ZXingScannerPage();
                        scannerPage.OnScanResult += ScannerPage_OnScanResult;
                        lordaLix.RT.AppManager.IsScannerEnabled = true;
                        // This branch does not check the detail page's type, so a detail that is
                        // not a VWWebPage makes the cast null, throws here, and ends in the ERROR
                        // result below.
                        BarcodeNavigation = (page as VWWebPage).Navigation;
                        await BarcodeNavigation.PushModalAsync(scannerPage);
                    }
                }
            }
            catch (Exception ex)
            {
                base.DispatchPluginResult(new PluginResult(plugin.hdr.CallbackId, PluginResult.Status.ERROR, ex));
            }
        }

        /// <summary>
        /// The scanner page's scan result
        /// </summary>
        /// <param name="data">Data.</param>
        private void ScannerPage_OnScanResult(ZXing.Result data)
        {
            // The page is captured and analysis is switched off right away on the calling thread,
            // so no more frames are decoded while the main-thread work waits in the queue.
            var scanner = scannerPage;
            if (scanner != null)
                scanner.IsAnalyzing = false;
            Device.BeginInvokeOnMainThread(() =>
            {
            // Only the first queued result for the current page goes on, because it clears
            // scannerPage. A later result from the same page, or from a page replaced by a newer
            // Scan, fails the reference check and returns.
            if (scanner == null || !ReferenceEquals(scannerPage, scanner))
                return;
            scannerPage = null;
            // Detaching the handler keeps this page from delivering any more results.
            scanner.OnScanResult -= ScannerPage_OnScanResult;
            BarcodeResultjson scanRes = null;
            try
            {
                if (BarcodeNavigation != null)
                    BarcodeNavigation.PopModalAsync();
                AppManager.Timber.Log(LogSeverity.Info, $"[BarcodeScan.ZSP_OnScanResult1] result = {data.Text}");
                if (!string.IsNullOrEmpty(data.Text))
                {
                    AppManager.Timber.Log(LogSeverity.Info, $"[BarcodeScan.ZSP_OnScanResult1] result = {data.Text}");
                    scanRes = new BarcodeResultjson();
                    scanRes.value = data.Text;
                    scanRes.type = data.BarcodeFormat.ToString();
                    // UPC_A codes get sym "Product"; every other format gets "Text".
                    if (data.BarcodeFormat == ZXing.BarcodeFormat.UPC_A)
                    {
                        scanRes.sym = "Product";
                    }
                    else
                    {
                        scanRes.sym = "Text";
                    }
                }
                else
                {
                    // Empty text is turned into an exception so the catch sends an ERROR result.
                    throw new Exception("No Result!");
                }
                // The single result is wrapped in a one-element array under "data". It holds the
                // text, the format name from BarcodeFormat.ToString() and the sym label.
                string ScanResult = "{\"data\":[" + JsonConvert.SerializeObject(scanRes) + "]}";
                AppManager.Timber.Log(LogSeverity.Info, $"[BarcodeScan.ZSP_OnScanResult1] 1 = {ScanResult}");
                DispatchPluginResult(new PluginResult(plugin.hdr.CallbackId, PluginResult.Status.OK, ScanResult));
                AppManager.Timber.Log(LogSeverity.Info, $"[BarcodeScan.ZSP_OnScanResult1] 2");
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, $"[BarcodeScan.ZSP_OnScanResult1] in exception");
                DispatchPluginResult(new PluginResult(plugin.hdr.CallbackId, PluginResult.Status.ERROR, ex));
            }
            });
        }
    }
}
