/*
 * Reads NFC tags and pushes each tag's details to the web page shown in the app's master-detail
 * layout. StartNFC turns scanning on through the platform NFC helper and subscribes HandleNewTag
 * to the tag device's NewTag event. StopNFC turns scanning off and detaches that handler. The
 * device field is the state the two share, so StopNFC can unsubscribe from the same instance that
 * StartNFC subscribed to. HandleNewTag turns the tag and its NDEF records into a dictionary,
 * serializes it to JSON and runs it as script in the page, writing byte arrays as lowercase hex.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using lordaLix.RT;
using lordaLix.RT.Library;
using lordaLix.Forms.Library.Utils;
using Xamarin.Forms;

namespace lordaLix.UI.AnywherePlugins
{
    public class NFCPlugin : PluginBase
    {
        /// <summary>
        /// Null until StartNFC assigns it and again after StopNFC, so a null value means no handler
        /// is attached.
        /// </summary>
        INfcForms device;
        /// <summary>
        /// Failures are logged and sent to the request's callback as an error. Success sends
        /// nothing, because tag data arrives later through HandleNewTag.
        /// </summary>
        public void StartNFC(PluginRequest options)
        {
            try
            {
                DependencyService.Get<INFCHelper>().StartNFC();

                device = DependencyService.Get<INfcForms>();
                device.NewTag += HandleNewTag;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Warn, $"[NFCPluign.StartNFC] ", ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }
        public void StopNFC(PluginRequest options)
        {
            try
            {
                DependencyService.Get<INFCHelper>().StopNFC();

                // Skipping the detach when device is null lets StopNFC run without an earlier
                // StartNFC, and the helper is still told to stop.
                if (device != null)
                {
                    // The handler must be removed before the field is cleared, because it can only
                    // be removed from the instance it was added to.
                    device.NewTag -= HandleNewTag;
                    device = null;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Warn, $"[NFCPluign.StopNFC] ", ex);
                DispatchPluginResult(new PluginResult(options.hdr.CallbackId, PluginResult.Status.Error, ex));
            }
        }
        /// <summary>
        /// Results reach the page as script, not through a request's callback id; the fixed id
        /// NFCRESULT with EventOk or EventError marks them as events. When the main page is not a
        /// master-detail page whose detail is a VWWebPage, the tag is dropped without logging.
        /// </summary>
        public void HandleNewTag(object sender, NfcFormsTag e)
        {
            VWWebPage pg = null;
            try
            {
                if (Application.Current.MainPage is MasterDetailPage)
                {
                    var Master = (Application.Current.MainPage as MasterDetailPage);

                    if (Master.Detail is VWWebPage)
                    {
                        pg = Master.Detail as VWWebPage;

                        // These keys become the JSON field names the page reads. Optional fields
                        // such as id and tech_list are left out, not set to null.
                        var strings = new Dictionary<string, object>();

                        if (e != null)
                        {
                            if (e.Id != null)
                                strings["id"] = byteArrayToHexString(e.Id);

                            strings["is_connected"] = e.IsConnected;
                            strings["is_writeable"] = e.IsWriteable;
                            strings["max_size"] = e.MaxSize;

                            if (e.TechList != null)
                                strings["tech_list"] = e.TechList;

                            // An absent or empty NDEF message becomes an empty string, not an
                            // empty list, so the page must accept both types.
                            if (e.NdefMessage != null && e.NdefMessage.Count > 0)
                            {
                                List<Dictionary<string, Object>> ndefstrings = new List<Dictionary<string, Object>>();
                                foreach (var ndefRecord in e.NdefMessage)
                                {
                                    Dictionary<string, Object> currString = new Dictionary<string, Object>();

                                    // Null records are skipped, so ndef_message may hold fewer
                                    // entries than the tag's message.
                                    if(ndefRecord != null)
                                    {
                                        if(ndefRecord.Id != null)
                                            currString["id"] = byteArrayToHexString(ndefRecord.Id);
                                        if(ndefRecord.Type != null)
                                            currString["type"] = byteArrayToHexString(ndefRecord.Type);                                        
                                        currString["type_name_format"] = ndefRecord.TypeNameFormat;
                                        currString["is_valid"] = ndefRecord.CheckIfValid();
                                        if(ndefRecord.Payload != null)
                                            currString["payload"] = byteArrayToHexString(ndefRecord.Payload);
                                        ndefstrings.Add(currString);
                                    }
                                }
                                strings["ndef_message"] = ndefstrings;
                            }
                            else
                                strings["ndef_message"] = "";

                            var response = new PluginResult("NFCRESULT", PluginResult.Status.EventOk, JsonConvert.SerializeObject(strings));

                            pg.ExecuteScript($"{response}");
                        }
                        else
                        {
                            // This is caught below with pg already set, so the page still receives
                            // an EventError.
                            throw new Exception("Invalid NFC Payload");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // pg is non-null only once a VWWebPage was found. That decides whether the page is
                // told of the error with a warning logged, or the error is only logged.
                if (pg != null)
                {
                    var response = new PluginResult("NFCRESULT", PluginResult.Status.EventError, ex);
                    pg.ExecuteScript($"{response}");
                    AppManager.Timber.Log(LogSeverity.Warn, $"[NFCPlugin.HandleNewTag] ", ex);
                }
                else
                {
                    AppManager.Timber.Log(LogSeverity.Error, $"[NFCPlugin.HandleNewTag] Exception ", ex);
                }
            }
        }
        /// <summary>
        /// Writes bytes as decimal values in brackets: {1, 2, 3} becomes "[1,2,3]" and an empty
        /// array becomes "[]". TrimEnd drops the trailing comma that the loop leaves.
        /// </summary>
        String byteArrayToString(byte[] array)
        {
            try
            {
                var str = "";
                foreach (var b in array)
                {
                    str = str + b.ToString() + ",";
                }
                str = str.TrimEnd(',');

                return "[" + str+ "]";
            }
            catch (Exception ex)
            {
                throw ex;

            }
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits with a leading zero, so {0x04, 0xA1} gives
        /// "04a1" and an empty array gives an empty string. The capacity is preset to the exact
        /// output length, and callers check for null before calling.
        /// </summary>
        String byteArrayToHexString(byte[] array)
        {
            try
            {
                var hex = new System.Text.StringBuilder(array.Length * 2);
                foreach (var b in array)
                    hex.AppendFormat("{0:x2}", b);

                return hex.ToString();
            }
            catch (Exception ex)
            {
                throw ex;

            }
        }
    }
}
