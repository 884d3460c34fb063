/*
 * Collects device details, plus a GPS fix and an optional street address when the request asks for
 * them, and returns them as one JSON object under the request's callback id. GetLocation first
 * checks location permission and turns GPS on if it is off. When permission is missing, it also
 * requests it and queues an alert followed by the app settings screen. The request's JSON data can
 * set gpsaccuracy (raised to at least 15 and stored in AppManager), address (a boolean that turns
 * on reverse geocoding) and location (1 asks for a fix). Location keys appear only when a real fix
 * is found. Platform, model, name, version, device id, an empty user and two time values are added
 * on every call that does not fail. Exceptions outside the inner try blocks end in an ERROR
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Native.Utils;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lordaLix.UI.AnywherePlugins
{
    public class DeviceInfoPlugin : PluginBase
    {
        /// <summary>
        /// Latest fix. Each call resets it to a placeholder whose fields are -1, and the result
        /// check treats that as having no fix.
        /// </summary>
        private Xamarin.Essentials.Location location;
        /// <summary>
        /// A new dictionary is built on each call before any key is set, and every key is written
        /// once. So each Contains check below takes its Add branch.
        /// </summary>
        private Dictionary<string, object> DeviceInfo;

        /// <summary>
        /// The Method Is Used to Capture The Mobile Device Location and Creates JSON Response.
        /// <param name='options'>Message.</param>
        /// </summary>
        public async Task GetLocation(PluginRequest options)
        {
            string deviceInfo = string.Empty;
            string address = string.Empty;
            // Whether to reverse-geocode the fix; stays false unless the request's address token
            // is true.
            var adrs = false;

            try
            {
                LocationManager locationmanager;
                // Used only to ask whether the GPS provider is switched on.
                locationmanager = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);

                // With permission granted, the only step is making sure GPS is on. Otherwise GPS
                // is enabled, permission is requested, and an alert and the settings screen are
                // queued for the main thread.
                if (await DependencyService.Get<ILocationPermission>().CheckLocationWhenInUsePermission() == lordaLix.RT.PermissionStatus.Granted)
                {
                    if (!locationmanager.IsProviderEnabled(LocationManager.GpsProvider))//Enable GPS if not enabled
                    {
                     await   DependencyService.Get<IGetLocation>().EnableLocation();
                    }
                    AppManager.Timber?.Log(LogSeverity.Info, "[DeviceInfoPlugin] LocationWhenInUsePermission GRANTED");
                }
                else
                {
                    if (!locationmanager.IsProviderEnabled(LocationManager.GpsProvider))//Enable GPS if not enabled
                    {
                   await     DependencyService.Get<IGetLocation>().EnableLocation();
                    }
                    AppManager.Timber?.Log(LogSeverity.Info, "[DeviceInfoPlugin] RequestLocationWhenInUsePermission");
                    await DependencyService.Get<ILocationPermission>().RequestLocationWhenInUsePermission();

                    // BeginInvokeOnMainThread only queues the work, so this await ends right away.
                    // The location is read without waiting for the user to close the alert or the
                    // settings screen.
                    await Task.Run(() =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Permissions", "1. For continous / background Location Updates, Please select 'Allow all the time' option in Unify app permission settings \n 2. Go To Battery Option & Select No Restrictions To Make Geo Features Work Properly!!", "OK");

                            AppManager.Timber?.Log(LogSeverity.Info, "[DeviceInfoPlugin] OpenSettingsUI");
                            DependencyService.Get<ILocationPermission>().OpenSettingsUI(1000);
                        });
                    });
                }

                DeviceInfo = new Dictionary<string, object>();

                // The -1 values mark the fields as unset. The check after the fix attempt relies
                // on Latitude and Longitude still being -1 when no fix arrived.
                location = new Xamarin.Essentials.Location()
                {
                    Accuracy = -1,
                    Altitude = -1,
                    Latitude = -1,
                    Longitude = -1,
                    Speed = -1
                };

                // Empty request data skips every location step, so only the device fields are
                // returned.
                if (!string.IsNullOrEmpty(options.data))
                {
                    JObject joData = JObject.Parse(options.data);
                    // This lookup is case-sensitive, so the key must be exactly "gpsaccuracy" even
                    // though the read on the next line ignores case.
                    if (joData.GetValue("gpsaccuracy") != null)
                    {
                        // TryParse writes straight into AppManager.gpsaccuracy and sets it to 0
                        // when parsing fails. For example, "5" becomes 15, "30" stays 30, and
                        // "abc" becomes 0 and then 15.
                        double.TryParse(joData.GetValue("gpsaccuracy", StringComparison.OrdinalIgnoreCase).ToString().Trim(), out AppManager.gpsaccuracy);
                        if (AppManager.gpsaccuracy < 15)
                        {
                            AppManager.gpsaccuracy = 15;
                        }
                    }
                    JToken jtoken = joData.GetValue("address");
                    if (jtoken != null)
                    {
                        adrs = (bool)jtoken;
                    }
                    JToken jtokenLocation = joData.GetValue("location");
                    if (jtokenLocation != null)
                    {
                        int intLocation = -1;
                        // Only the value 1 asks for a fix. A missing, unparsable or other value
                        // keeps the placeholder, so no coordinates are returned.
                        int.TryParse(jtokenLocation.ToString(), out intLocation);
                        if (intLocation == 1)
                        {
                            if (!locationmanager.IsProviderEnabled(LocationManager.GpsProvider))
                            {
                                //Enable GPS if not enabled
                                try
                                {
                                    // With GPS off, enabling it and reading a fix run on a worker
                                    // thread. The lambda's local variable hides the field, so the
                                    // fix is copied to this.location by name. A failure here is
                                    // only logged and keeps the placeholder.
                                    await Task.Run(async () =>
                                    {
                                        await DependencyService.Get<IGetLocation>().EnableLocation();
                                        Xamarin.Essentials.Location location = await Xamarin.Essentials.Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(AppManager.gpstimeoutinsecs)));

                                        this.location = location;
                                    });
                                }
                                catch (Exception ex)
                                {
                                    AppManager.Timber?.Log(LogSeverity.Warn, "[DeviceInfoPlugin] GetAddress Exception" + ex.Message);
                                }
                            }
                            else
                            {
                                location.Accuracy = AppManager.gpsaccuracy;
                                // GetLocationAsync waits up to AppManager.gpstimeoutinsecs seconds
                                // and can return null, which the next check treats as having no
                                // fix.
                                location = await Xamarin.Essentials.Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(AppManager.gpstimeoutinsecs)));
                            }
                            // A fix is used only when it is non-null and neither coordinate is -1.
                            // The address lookup also needs both coordinates to be non-zero.
                            if (location != null && location.Latitude != -1 && location.Longitude != -1)
                            {
                                if (adrs && location.Latitude != 0 && location.Longitude != 0)
                                {
                                    try
                                    {
                                        // The lookup is awaited, so the address found is the one
                                        // added below.
                                        await Device.InvokeOnMainThreadAsync(async () =>
                                        {
                                            await Task.Run(async () =>
                                            {
                                                // Reads this.location, the same object both branches
                                                // above stored and the check just tested.
                                                address = await DependencyService.Get<IGetLocation>().GetAddress(this.location.Latitude, this.location.Longitude);
                                            });
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        AppManager.Timber?.Log(LogSeverity.Warn, "[DeviceInfoPlugin] GetAddress Exception ", ex);
                                    }
                                    // The address key is added even when the lookup threw; in that
                                    // case it holds an empty string.
                                    if (DeviceInfo.Keys.Contains("address"))
                                    {
                                        DeviceInfo.Add("address", address);
                                    }
                                    else
                                    {
                                        DeviceInfo.Add("address", address);
                                    }
                                }
                                // Accuracy, altitude and speed are nullable in Xamarin.Essentials,
                                // so any the platform did not report are serialized as null.
                                if (DeviceInfo.Keys.Contains("longitude"))
                                {
                                    DeviceInfo["longitude"] = location.Longitude;
                                }
                                else
                                {
                                    DeviceInfo.Add("longitude", location.Longitude);
                                }
                                if (DeviceInfo.Keys.Contains("latitude"))
                                {
                                    DeviceInfo["latitude"] = location.Latitude;
                                }
                                else
                                {
                                    DeviceInfo.Add("latitude", location.Latitude);
                                }
                                if (DeviceInfo.Keys.Contains("accuracy"))
                                {
                                    DeviceInfo["accuracy"] = location.Accuracy;
                                }
                                else
                                {
                                    DeviceInfo.Add("accuracy", location.Accuracy);
                                }
                                if (DeviceInfo.Keys.Contains("altitude"))
                                {
                                    DeviceInfo["altitude"] = location.Altitude;
                                }
                                else
                                {
                                    DeviceInfo.Add("altitude", location.Altitude);
                                }
                                if (DeviceInfo.Keys.Contains("speed"))
                                {
                                    DeviceInfo["speed"] = location.Speed;
                                }
                                else
                                {
                                    DeviceInfo.Add("speed", location.Speed);
                                }
                            }
                        }
                    }
                }
                // These device fields are filled whether or not location was requested or found.
                if (DeviceInfo.Keys.Contains("systemname"))
                {
                    DeviceInfo["systemname"] = Xamarin.Essentials.DeviceInfo.Platform;
                }
                else
                {
                    DeviceInfo.Add("systemname", Xamarin.Essentials.DeviceInfo.Platform);
                }

                if (DeviceInfo.Keys.Contains("user"))
                {
                    // user is always an empty string.
                    DeviceInfo["user"] = "";
                }
                else
                {
                    DeviceInfo.Add("user", "");
                }
                if (DeviceInfo.Keys.Contains("deviceid"))
                {
                    // The device id comes from the platform IDeviceDetails service and is read
                    // once for whichever branch runs.
                    DeviceInfo["deviceid"] = DependencyService.Get<IDeviceDetails>().GetDeviceId();
                }
                else
                {
                    DeviceInfo.Add("deviceid", DependencyService.Get<IDeviceDetails>().GetDeviceId());
                }
                if (DeviceInfo.Keys.Contains("model"))
                {
                    DeviceInfo["model"] = Xamarin.Essentials.DeviceInfo.Model;
                }
                else
                {
                    DeviceInfo.Add("model", Xamarin.Essentials.DeviceInfo.Model);
                }

                if (DeviceInfo.Keys.Contains("date"))
                {
                    // date holds DateTime.Now.Ticks as text: the count of 100-nanosecond intervals
                    // since the start of year 1 in local time, not a Unix time.
                    DeviceInfo["date"] = DateTime.Now.Ticks.ToString();
                }
                else
                {
                    DeviceInfo.Add("date", DateTime.Now.Ticks.ToString());
                }
                if (DeviceInfo.Keys.Contains("timestamp"))
                {
                    // timestamp is local time as year-month-day, 24-hour time, then the UTC offset
                    // such as +05:30.
                    DeviceInfo["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz");
                }
                else
                {
                    DeviceInfo.Add("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss zzz"));
                }
                if (DeviceInfo.Keys.Contains("name"))
                {
                    DeviceInfo.Add("name", Xamarin.Essentials.DeviceInfo.Name);
                }
                else
                {
                    DeviceInfo.Add("name", Xamarin.Essentials.DeviceInfo.Name);
                }
                if (DeviceInfo.Keys.Contains("systemversion"))
                {
                    DeviceInfo.Add("systemversion", Xamarin.Essentials.DeviceInfo.Version);
                }
                else
                {
                    DeviceInfo.Add("systemversion", Xamarin.Essentials.DeviceInfo.Version);
                }
                // Serializes to a flat JSON object keyed by the names above, with location values
                // as numbers.
                deviceInfo = JsonConvert.SerializeObject(DeviceInfo);
                AppManager.Timber.Log(LogSeverity.Info, $" [DeviceINfoPLugin] Value = {deviceInfo}");

                // OK is sent only after every field above has been set; an exception before this
                // point skips it and sends ERROR instead.
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.OK, deviceInfo));
                if (await Analytics.IsEnabledAsync())
                {
                    var type = "deviceinfo";
                    var data = new Dictionary<string, string> { [type] = deviceInfo };
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, ex);
                base.DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.ERROR, ex));
            }
        }
    }
}
