/*
 * Defines the PermissionStatus values Unknown through Restricted, numbered 0 to 4 implicitly. Also
 * declares location-permission operations: checking when-in-use and always access, checking
 * whether location services are on, requesting or checking status, and opening settings screens.
 */
using System.Threading.Tasks;

namespace lordaLix.RT
{
	public enum PermissionStatus
	{
		Unknown,
		Denied,
		Disabled,
		Granted,
		Restricted
	}
	public interface ILocationPermission
	{
		Task<bool> IsLocationPermissionGranted();
		Task<bool> IsLocationAlwaysPermissionGranted();
		bool IsLocationServiceEnabled();
		bool OpenDeviceLocationSettingsPage();
		Task<lordaLix.RT.PermissionStatus> RequestLocationWhenInUsePermission();
		Task<lordaLix.RT.PermissionStatus> CheckLocationWhenInUsePermission();
		Task<lordaLix.RT.PermissionStatus> CheckLocationAlwaysPermission();
		bool OpenSettingsUI(int requestcode);

	}

}
