// Stand-in for ZXing.Net.Mobile.Forms: ZXingScannerPage. There is no camera here, so the page never scans by
// itself; it raises OnScanResult only when a caller (the host or a test) hands it a result through Scanned, and only
// while the page is analyzing.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(ZXing.Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsAnalyzing { get; set; } = true;

        /// <summary>Hands a scanned result to the page, which raises OnScanResult with it.</summary>
        public void Scanned(ZXing.Result result)
        {
            if (IsAnalyzing)
                OnScanResult?.Invoke(result);
        }
    }
}
