/*
 * Shows a camera scan control on a page and passes its barcode and face results on through the
 * page's own events. The parameterless constructor wires both control events, while the other one
 * sets the control's scan type first and wires only the matching handler. Face results appear in
 * an alert, and only the success message is forwarded.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;
using static lordaLix.Forms.Library.CustomControls.VWCameraScanView;

namespace lordaLix.UI
{
    public partial class livecam : PageBase
    {
        public livecam()
        {
            InitializeComponent();
            browser.Scan += OnScan;
            browser.FaceResult += OnFaceScan;
        }

        public livecam(string scantype)
        {
            InitializeComponent();
            browser.SetScanType(scantype);
            // Matching ignores case; any other scantype wires neither handler, so no event is
            // raised.
            if (scantype.Equals("Barcode", StringComparison.OrdinalIgnoreCase))
            {
                browser.Scan += OnScan;
            }
            else if (scantype.Equals("Face", StringComparison.OrdinalIgnoreCase))
            {
                browser.FaceResult += OnFaceScan;
            }

        }

        // Delegate Type
        public delegate void ScanEvent(EventArgs e, string data);
        public delegate void FaceScanEvent(EventArgs e, string data);

        // Event Declaration
        public event ScanEvent ScanResult;

        // Event Raisor
        public virtual void OnScan(EventArgs e, string data)
        {
            // Invoke the Event
            if (ScanResult != null)
            {
                ScanResult(e, data);
            }
        }

        public event FaceScanEvent FaceScanResult;

        // Event Raisor
        public virtual async void OnFaceScan(EventArgs e, string data)
        {
            // The comparison is exact and case-sensitive, and any other message is ignored.
            if (data == "Face succesfully detected!")
            {
                // This is awaited, so FaceScanResult fires only after the alert is dismissed.
                await this.DisplayAlert("Scan Result", data, "OK");
                // Invoke the Event
                if (FaceScanResult != null)
                {
                    FaceScanResult(e, data);
                }
            }
            else if (data == "Face didnt match!")
                await this.DisplayAlert("Scan Result", data, "OK");

        }
    }
}
