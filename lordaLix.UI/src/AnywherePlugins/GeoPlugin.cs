/*
 * Handles location tracking, GPS time reads and geofencing for plugin requests, reporting each
 * outcome through DispatchPluginResult. StartTracking checks the request, makes sure the app has
 * always-on location permission, inserts a GeoTask_Info row in the local DB and starts
 * LocationTracker. StopTracking stops by the remembered Tracker_ID and deletes that same
 * geoTask_Info, so it relies on an earlier StartTracking on the same instance. Before a task name
 * is handed to the DB executors or the tracker, a suffix is appended to it on the request's own
 * metadata. AddFences runs a DB task whose result lists the new fences and starts monitoring each
 * one; RemoveFence runs a removal task and stops the fence whose id comes back. GetLocationTime
 * waits on a TaskCompletionSource that it publishes through AppManager.PrintUTCTask.
 */
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Geofence;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Library.Utils;
using lordaLix.RT.Native.Utils;
using lordaLix.UI.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;
using Xamarin.Forms;

namespace lordaLix.UI.AnywherePlugins
{
    public class GeoPlugin : PluginBase
    {
        private bool timeResult;

        public static TaskCompletionSource<bool> ResultTask;

        private GeoTask_Info geoTask_Info;

        private string Tracker_ID = string.Empty;

        public GeoPlugin()
        {
            // Every GeoPlugin construction initializes CrossGeofence with Geofencer at
            // BalancedPower priority.
            Geofence.Plugin.CrossGeofence.Initialize<Geofencer>(Geofence.Plugin.Abstractions.GeofencePriority.BalancedPower, 0f, true, true);
        }

        /// <summary>
        /// Checks only the outer brackets after trimming, so "{abc}" passes. "[1,2]" also passes,
        /// but JObject.Parse then throws on it, and GetLocationTime's catch reports that.
        /// </summary>
        bool IsJson(string str)
        {
            str = str.Trim();
            return str.StartsWith("{") && str.EndsWith("}")
                   || str.StartsWith("[") && str.EndsWith("]");
        }

        /// <summary>
        /// A null requestData does nothing and dispatches no result. Otherwise, data, meta,
        /// meta.Component and meta.Task must all be set, or the request is reported as
        /// APP_HANDLED_EX.
        /// </summary>
        public async Task StartTracking(PluginRequest requestData)
        {
            try
            {
                if (requestData != null)
                {
                    if (requestData.data != null && requestData.meta != null && !string.IsNullOrEmpty(requestData.meta.Component) && !string.IsNullOrEmpty(requestData.meta.Task))
                    {
                        await GetStartTrackingResult(requestData);
                    }
                    else
                    {
                        throw new Exception("One or More Mandatory Inputs For GeoPlugin Is Null");
                    }

                    DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK));
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// tracker_id is optional; without it, Tracker_ID keeps its previous value, which starts
        /// empty. tracker_prop_task_data must hold JSON with a _hseg key, and each level is
        /// re-parsed from its ToString text; a missing _hseg throws.
        /// </summary>
        private async Task GetStartTrackingResult(PluginRequest requestJson)
        {
            Dictionary<string, object> AddtionalInputs = null;

            try
            {
                Dictionary<string, object> requestControl = JsonConvert.DeserializeObject<Dictionary<string, object>>(requestJson.data);
                if (requestControl.ContainsKey("tracker_id"))
                {
                    Tracker_ID = requestControl["tracker_id"].ToString();
                }
                if (requestControl.ContainsKey("tracker_prop_task_data"))
                {
                    var propTaskData = JsonConvert.DeserializeObject<Dictionary<string, object>>(requestControl["tracker_prop_task_data"].ToString());
                    AddtionalInputs = JsonConvert.DeserializeObject<Dictionary<string, object>>(propTaskData["_hseg"].ToString());
                }

                AppManager.Timber.Log(LogSeverity.Info, "[ GeoPlugin ] Permission Starts");

                // Permission is requested whenever it is not granted, and tracking does not start
                // if it is refused.
                var isPermissionGranted = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                if (isPermissionGranted != PermissionStatus.Granted)
                {
                    var result = await Permissions.RequestAsync<Permissions.LocationAlways>();
                    if (result != PermissionStatus.Granted)
                    {
                        throw new Exception("Unable To Start GeoTracking, Permission Not Granted");
                    }
                }

                AppManager.Timber.Log(LogSeverity.Info, "[ GeoPlugin ] inside IF");

                // Changes the caller's metadata in place, so task "visit" becomes "visit_gtupd".
                requestJson.meta.Task += "_gtupd";
                geoTask_Info = new GeoTask_Info(Tracker_ID, requestJson.meta, AddtionalInputs);
                geoTask_Info.server_id = AppManager.SelectedServer.id;

                // The DB insert comes before tracking starts, so a failed insert leaves tracking
                // off.
                await LocalDBHelper.ExecuteOnDBAsync(geoTask_Info, AppConstants.SYS_GEOTRACK_INS);

                LocationTracker.StartLocationTracking(geoTask_Info);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the UTC time from the given provider, which defaults to "gps". Completion is
        /// signalled by whoever resolves AppManager.PrintUTCTask. Empty request data uses the
        /// default provider.
        /// </summary>
        public async void GetLocationTime(PluginRequest requestData)
        {
            string _provider = "gps";
            try
            {
                {
                    if (!string.IsNullOrEmpty(requestData.data) && IsJson(requestData.data))
                    {
                        JObject requestDataObj = JObject.Parse(requestData.data);
                        if(requestDataObj.ContainsKey("prov"))
                        {
                            _provider = (string)requestDataObj.GetValue("prov");
                        }
                    }    
                    // Each call replaces both the static ResultTask and AppManager.PrintUTCTask,
                    // so an earlier call still waiting is no longer the one AppManager refers to.
                    ResultTask = new TaskCompletionSource<bool>();
                    AppManager.PrintUTCTask = ResultTask;
                    await DependencyService.Get<IGetLocation>().GetGPSTime(_provider);
                    // True gives OK with the JSON text {"locutctime":"X"}, where X is
                    // AppManager.utcTime inserted as is. False gives APP_HANDLED_EX with no
                    // exception attached.
                    timeResult = await ResultTask.Task;
                    if (timeResult)
                    {
                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK, "{\"locutctime\":\"" + AppManager.utcTime + "\"}"));
                        return;
                    }
                    DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX));
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, ex.Message);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// Uses the Tracker_ID and geoTask_Info left by this instance's last StartTracking; the
        /// request itself is used only for its callback id.
        /// </summary>
        public async void StopTracking(PluginRequest requestData)
        {
            try
            {
                // Stop Tracker
                LocationTracker.StopLocationTracking(Tracker_ID);

                await LocalDBHelper.ExecuteOnDBAsync(geoTask_Info, AppConstants.SYS_GEOTRACK_DEL);

                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// Appends "_gtsp" to the caller's task name and stops all tracking under that name. A null
        /// meta throws and is reported through the catch.
        /// </summary>
        public void StopAllTracking(PluginRequest requestData)
        {
            try
            {
                requestData.meta.Task += "_gtsp";

                LocationTracker.StopAllLocationTracking(requestData.meta.Task);

                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// A null requestData does nothing. On success the payload is {"created_fence_ids":[...]},
        /// holding only the ids of fences that began monitoring.
        /// </summary>
        public async Task AddFences(PluginRequest requestData)
        {
            Dictionary<string, object> geoFencingRes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (requestData != null)
            {
                try
                {
                    geoFencingRes["created_fence_ids"] = await GetAddFenceResult(requestData.meta, requestData.data);
                    DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK, JsonConvert.SerializeObject(geoFencingRes)));
                }
                catch (Exception ex)
                {
                    AppManager.Timber.Log(LogSeverity.Info, "AddFences", ex);
                    DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
                }
            }
        }

        private async Task<List<string>> GetAddFenceResult(Metadata requestJson_Meta, string requestJson_Data)
        {
            try
            {
                // Parsing first makes data that is not a JSON object fail before the DB task runs.
                var appReqJO = JObject.Parse(requestJson_Data);
                requestJson_Meta.Task += "_gfcr";
                string _taskRes = await LocalDBServiceExecutor.ExecuteOnDBAsync(requestJson_Data, requestJson_Meta);
                // An empty DB result is treated as "{}", which yields an empty id list.
                if (string.IsNullOrEmpty(_taskRes))
                {
                    _taskRes = "{}";
                }

                Dictionary<string, object> geofencingBL = JsonConvert.DeserializeObject<Dictionary<string, object>>(_taskRes);
                List<string> createdFenceIds = new List<string>();
                // The MSTD_GEOFENCE_CTRL key only gates the read; the fences themselves come from
                // new_fence_list, which must then exist.
                if (geofencingBL.ContainsKey("MSTD_GEOFENCE_CTRL"))
                {
                    List<Dictionary<string, object>> fence_dec_list = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(geofencingBL["new_fence_list"].ToString());
                    foreach (Dictionary<string, object> fence_details_dec in fence_dec_list)
                    {
                        // One bad fence makes the whole call throw, and fences started earlier in
                        // this loop stay monitored.
                        if (!fence_details_dec.ContainsKey("MSTD_CENTER_LAT") ||
                            !fence_details_dec.ContainsKey("MSTD_CENTER_LNG") ||
                            !fence_details_dec.ContainsKey("MSTD_RADIUS_M"))
                        {
                            throw new Exception("Unable to create GeoFence, invalid fence properties.");
                        }

                        double center_lat = -1;
                        double center_lon = -1;
                        double radius_m = -1;
                        string geoLat = fence_details_dec["MSTD_CENTER_LAT"].ToString();
                        string geoLon = fence_details_dec["MSTD_CENTER_LNG"].ToString();
                        string geoRad = fence_details_dec["MSTD_RADIUS_M"].ToString();
                        string fence_enter_task_name = "";
                        // The default names build on the already suffixed task, so "visit" gives
                        // "visit_gfcr_gfent" and "visit_gfcr_gfext". A key present with a null
                        // value gives a null name, which fails the check below.
                        fence_enter_task_name = fence_details_dec.ContainsKey("MSTD_ENTER_TASK") ? fence_details_dec["MSTD_ENTER_TASK"]?.ToString() : requestJson_Meta.Task + "_gfent";
                        string fence_exit_task_name = "";
                        fence_exit_task_name = fence_details_dec.ContainsKey("MSTD_EXIT_TASK") ? fence_details_dec["MSTD_EXIT_TASK"]?.ToString() : requestJson_Meta.Task + "_gfext";
                        // MSTD_FENCE_ID is required too; a missing key throws
                        // KeyNotFoundException.
                        string fence_id = fence_details_dec["MSTD_FENCE_ID"].ToString();

                        // double.TryParse uses the current culture, so "12.5" fails under a
                        // culture whose decimal separator is a comma.
                        if (double.TryParse(geoLat, out center_lat) &&
                            double.TryParse(geoLon, out center_lon) &&
                            double.TryParse(geoRad, out radius_m) &&
                            !string.IsNullOrEmpty(fence_enter_task_name) &&
                            !string.IsNullOrEmpty(fence_exit_task_name))
                        {
                            // Permission is requested once for each valid fence inside the loop,
                            // and a refusal stops the remaining fences.
                            var result = await Permissions.RequestAsync<Permissions.LocationAlways>();
                            if (result != PermissionStatus.Granted)
                            {
                                throw new Exception("Unable to create GeoFence, permission is not provided");
                            }

                            // fence_context carries the whole fence dictionary, including any
                            // extra keys from the DB result.
                            GeoFence GeoFencing = new GeoFence
                            {
                                fence_id = fence_id,
                                center_lat = center_lat,
                                center_lon = center_lon,
                                radius_m = radius_m,
                                enter_task_name = fence_enter_task_name,
                                exit_task_name = fence_exit_task_name,
                                fence_context = fence_details_dec
                            };

                            GeoFencing.StartMonitoring();
                            createdFenceIds.Add(fence_id);
                        }
                        else
                        {
                            throw new Exception("Unable to create GeoFence, center/lat/lon should not be empty");
                        }

                    }
                }
                return createdFenceIds;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task RemoveFence(PluginRequest requestData)
        {
            try
            {
                await GetRemoveFenceResult(requestData.meta, requestData.data);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        /// <summary>
        /// Requires a non-empty task name, appends "_gfrm", and passes fence_prop_task_data, or
        /// "{}" when it is absent, to the DB task. A fence is stopped only if the result's _hseg
        /// holds a fence_id; otherwise nothing is stopped and RemoveFence still reports OK.
        /// </summary>
        private async Task GetRemoveFenceResult(Metadata meta, string requestJson)
        {
            try
            {
                var appReqJO = JObject.Parse(requestJson);
                if (string.IsNullOrEmpty(meta.Task)) throw new Exception("Unable to remove GeoFence, fence task_name is empty");

                meta.Task += "_gfrm";

                string process_data = "{}";

                JToken jtProcessData = appReqJO.GetValue("fence_prop_task_data");

                if (jtProcessData != null)
                    process_data = jtProcessData.ToString();

                string _taskRes = await LocalDBServiceExecutor.ExecuteOnDBAsync(process_data, meta);
                if (string.IsNullOrEmpty(_taskRes))
                {
                    _taskRes = "{}";
                }

                Dictionary<string, object> geofencingBL = JsonConvert.DeserializeObject<Dictionary<string, object>>(_taskRes);
                if (geofencingBL.ContainsKey("_hseg"))
                {
                    var geofenceHSEG = JsonConvert.DeserializeObject<Dictionary<string, object>>(geofencingBL["_hseg"].ToString());
                    if (geofenceHSEG != null && geofenceHSEG.ContainsKey("fence_id"))
                        LocationFencer.StopMonitoring(geofenceHSEG["fence_id"].ToString());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stops every monitored fence through LocationFencer and reports OK, or APP_HANDLED_EX if
        /// that throws.
        /// </summary>
        public void RemoveAllFences(PluginRequest requestData)
        {
            try
            {
                GetRemoveAllFencesResult();
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.OK));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.APP_HANDLED_EX, ex));
            }
        }

        private void GetRemoveAllFencesResult()
        {
            try
            {
                LocationFencer.StopMonitoringAll();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
