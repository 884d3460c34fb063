/*
 * Handles the web page's notification requests: fetching notifications, opening the screen a push
 * message targets, listing notification actions, and removing and acknowledging messages. Every
 * public method follows one pattern. It does nothing when the request is null, throws when the
 * device has no connectivity, then calls RNSHelper or app services and reports to the request's
 * callback id. Web exceptions are reported without logging; any other exception is logged as an
 * error first. Notification action details are fetched from the selected server and kept on
 * AppManager for later calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using lordaLix.Forms.Library;

namespace lordaLix.UI.AnywherePlugins
{
    public class NotificationPlugin : PluginBase
    {
        public NotificationPlugin()
        {
        }

        /// <summary>
        /// The request data must be a flat JSON object of string values. It becomes the
        /// registration dictionary passed to RNSHelper.GetRNSResponse, and the response is returned
        /// unchanged as the Ok payload.
        /// </summary>
        public async void FetchNotifications(PluginRequest requestData)
        {
            RNS_Registration_VM regmodel = null;
            try
            {
                if (requestData != null)
                {
                    if (Network.HasConnectivity())
                    {
                        regmodel = new RNS_Registration_VM();
                        // Empty data throws, and the general catch turns that into an Error
                        // result.
                        if (!string.IsNullOrEmpty(requestData.data))
                        {
                            regmodel.RNS_Reg_Dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(requestData.data);
                        }
                        else
                        {
                            throw new Exception("Mandatory Fields Not Available in Sencha Input Json !!");
                        }

                        var results = await RNSHelper.GetRNSResponse(regmodel);

                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Ok, results));
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Warn, "Not Connected to Network");
                        // Throwing here sends the no-network case through the general catch, so
                        // the callback receives an Error result after the warning.
                        throw new Exception("Not Connected to Network");
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[NotificationPlugin.Execute] Exception ", ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }

        /// <summary>
        /// Stores the push message described by the request on AppManager. When the master page is
        /// already loaded, it asks the hamburger menu page to act on the message through
        /// CheckActivityIsOffline.
        /// </summary>
        public async void LaunchTargetUI(PluginRequest requestData)
        {
            try
            {
                if (requestData != null)
                {
                    if (Network.HasConnectivity())
                    {
                        if (!string.IsNullOrEmpty(requestData.data))
                        {
                            var obj = JObject.Parse(requestData.data);
                            // The tp value is turned back into JSON text and read as a string
                            // dictionary, with key lookup ignoring case. A missing tp or msgno
                            // gives a null token whose ToString throws, which ends in an Error
                            // result.
                            AppManager.FCM_Notify = new FCM_Msg(JsonConvert.DeserializeObject<Dictionary<string, string>>(obj.GetValue("tp", StringComparison.OrdinalIgnoreCase).ToString()));
                            AppManager.FCM_Notify.FCM_MsgNo = obj.GetValue("msgno", StringComparison.OrdinalIgnoreCase).ToString();

                            // When the master page is not loaded yet, FCM_Notify stays set on
                            // AppManager and nothing more happens here.
                            if (AppManager.IsMasterPageLoaded)
                            {
                                var MainPage = Application.Current.MainPage;
                                if (MainPage is MasterDetailPage)
                                {
                                    // The cast expects the master pane to be a HamburgerPage; any
                                    // other type throws InvalidCastException, which becomes an
                                    // Error result.
                                    await ((HamburgerPage)(MainPage as MasterDetailPage).Master).CheckActivityIsOffline();
                                }
                            }                              
                        }
                        else
                        {
                            throw new Exception("Mandatory Fields Not Available in Sencha Input Json !!");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Warn, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[NotificationPlugin.Execute] LaunchTargetUI ", ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }

        /// <summary>
        /// Returns the notification details as JSON and loads them from the server only while the
        /// cached value is null.
        /// </summary>
        public async void FetchNotifyActions(PluginRequest requestData)
        {
            try
            {
                if(requestData != null)
                {
                    if (Network.HasConnectivity())
                    {
                        // A failed load leaves notifdetails null, so this call sends the JSON text
                        // null and the next call tries again.
                        if (AppManager.notifdetails == null)
                        {
                            await Get_Notify_Cat_Details();
                        }

                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Ok, JsonConvert.SerializeObject(AppManager.notifdetails)));
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Warn, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[NotificationPlugin.Execute] Exception ", ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }

        public async void RemoveNotify(PluginRequest requestData)
        {
            try
            {
                if(requestData != null)
                {
                    if (Network.HasConnectivity())
                    {
                        // The msgnos value is passed as one string both to the local notification
                        // removal and to the server delete.
                        var obj = JObject.Parse(requestData.data);
                        
                        // Local removal runs first, so if the server delete fails, the
                        // notification is still gone from the device and an Error is reported.
                        AppManager.FCMHelper.RemoveNotification(obj["msgnos"].ToString());
                        await RNSHelper.Notify_Delete(obj["msgnos"].ToString());

                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Ok));
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Warn, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[NotificationPlugin.Execute] Exception ", ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }

        public async void SendRNSAck(PluginRequest requestData)
        {
            try
            {
                if(requestData != null)
                {
                    if (Network.HasConnectivity())
                    {
                        var obj = JObject.Parse(requestData.data);

                        // Unlike LaunchTargetUI, this lookup matches the Msgno key with exact
                        // case, and a missing key throws on ToString.
                        await RNSHelper.Notify_Acknowledge(obj.GetValue("Msgno").ToString());

                        DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Ok));
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.Warn, "Not Connected to Network");
                        throw new Exception("Not Connected to Network");
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Error, $"[NotificationPlugin.Execute] Exception ", ex);
                DispatchPluginResult(new PluginResult(requestData.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }

        /// <summary>
        /// Every exception, including one from unparseable JSON, is swallowed, which leaves
        /// AppManager.notifdetails as it was.
        /// </summary>
        async Task Get_Notify_Cat_Details()
        {
            try
            {
                // Path.Combine joins base_url and the file name and adds the platform separator
                // only when base_url does not already end with one.
                string meta = await ServiceExecutor.FetchServerDetails(System.IO.Path.Combine(AppManager.SelectedServer.base_url, "unify_notifcn.json"));

                if (!string.IsNullOrEmpty(meta))
                {
                    // Parsing into a JObject first requires the text to be a JSON object; ToString
                    // then writes it out again for typed deserialization.
                    AppManager.notifdetails = JsonConvert.DeserializeObject<NotificationDetails_VM>(JObject.Parse(meta).ToString());
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
