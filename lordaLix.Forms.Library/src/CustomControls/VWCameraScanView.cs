/*
 * Carries camera scan results on a view. OnScan and OnScanType notify subscribers first and then
 * store the value in the data or dataType bindable property, so bound targets update after
 * handlers have run. SetScanType writes dataType and the static Typeofscan without raising
 * ScanType. OnFaceDone only forwards a status to FaceResult handlers.
 */
using System;
using Xamarin.Forms;


namespace lordaLix.Forms.Library.CustomControls
{
	public class VWCameraScanView : View
	{
        /// <summary>
        /// This is static, so every instance shares it, and the last SetScanType call sets it.
        /// </summary>
        public static string Typeofscan;

        /// <summary>
        /// Uses the generic Create overload, which takes the property from the lambda; the default
        /// is null.
        /// </summary>
        public static readonly BindableProperty Scandata =
        BindableProperty.Create<VWCameraScanView, string>(p => p.data, null);

        public string data
        {
            // Null until a scan has stored a value.
            get { return this.GetValue(Scandata)?.ToString(); }
            set { SetValue(Scandata, value); }
        }

        public static readonly BindableProperty ScandataType =
              BindableProperty.Create<VWCameraScanView, string>(p => p.dataType, null);

        public string dataType
        {
            get { return this.GetValue(ScandataType)?.ToString(); }
            set { SetValue(ScandataType, value); }
        }

        public delegate void EventScanHandler(EventArgs e, string data);
        public event EventScanHandler Scan;

        public event EventScanHandler ScanType;

        public event EventScanHandler FaceResult;
        

        #region Event Triggers

        public virtual  void OnScan(EventArgs e,string data)
        {
            if (Scan != null)
            {
                Scan(e, data);
            }
            // The value is stored even when no Scan handler is attached.
            this.data = data;
        }

        public virtual void OnScanType(EventArgs e, string data)
        {
            if (ScanType != null)
            {
                ScanType(e, data);
            }
            this.dataType = data;
        }

        public virtual void SetScanType(string data)
        { 
            // Because this field is static, a scan type set on one view is seen by all of them.
            Typeofscan = data;
            this.dataType = data;
        }

        public virtual void OnFaceDone(EventArgs e, string status)
        {
            if (FaceResult != null)
            {
                // Handlers get a fresh EventArgs rather than the e passed in.
                FaceResult(new EventArgs(), status);
            }
        }
        #endregion
    }
}
