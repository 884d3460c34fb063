/*
 * Builds a multi-line text report of device state from the platform IDeviceDetails service,
 * resolved through DependencyService. It covers network info, battery status and percentage, total
 * and available memory, internal storage size and free space, and default language. The
 * constructor is private, so the class is used only through its static method.
 */
using lordaLix.RT;
using lordaLix.RT.Native.Utils;
using Xamarin.Forms;

namespace lordaLix.Forms.Library
{
    public class DeviceDetails
    {
        private DeviceDetails()
        {

        }

        public static string GetDeviceDetails()
        {
            IDeviceDetails deviceDetails = DependencyService.Get<IDeviceDetails>();
            string strDetails = "";
            // Each value goes on its own "Label: value" line, with a unit suffix appended. For
            // example, a battery reading of 80 becomes "BatteryPercentage: 80%", and a memory
            // value of 2048 becomes "TotalMemory: 2048 MB".
            strDetails += "NetworkInfo: " + deviceDetails.GetNetworkInfo() +
                "\nBatteryStatus: " + deviceDetails.GetBatteryStatus() +
                "\nBatteryPercentage: " + deviceDetails.GetBatteryPercentage().ToString() + "%"+
                "\nTotalMemory: " + deviceDetails.GetTotalMemory().ToString() + " MB" +
                "\nAvailableMemory: " + deviceDetails.GetAvailableMemory().ToString() + " MB" +
                "\nTotalInternalSize: " + deviceDetails.GetTotalSize().ToString() + " MB" +
                "\nAvailableInternalSize: " + deviceDetails.GetAvailableSize().ToString() + " MB" +
                "\nDefaultLanugage: " + deviceDetails.GetDeviceDefaultLanguage();
            return strDetails;
        }
    }
}
