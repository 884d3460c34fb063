/*
 * Runs the sync-confirmation service call. It writes the view model's header and GUID list into a
 * ServiceHelper request, sends that through ServiceExecutor with the caller's UI context, then
 * reads the header and per-GUID statuses back into the same view model. A GUID-to-terminal-action
 * map, built while the request is written, lets each returned status be paired with its action.
 */
using lordaLix.RT.Library.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lordaLix.RT.Library.AutoSync
{
    public class SyncConfirm_Manager : ManagerBase
    {
        public static async Task<SyncConfirm_VM> Execute_Sync_Confirmation_Service(UIContext ObjUIContext, SyncConfirm_VM Object_VM_Ref)
        {
            SyncConfirm_VM Object_VM;
            try
            {
                // Object_VM is the caller's instance, not a copy, so response fields are written
                // into Object_VM_Ref and that same object is returned.
                Object_VM = Object_VM_Ref;
                // This map is filled only from non-empty input GUIDs and is used later to attach
                // terminal_action to each returned GUID.
                Dictionary<string, string> GUID_Task_Mapping = new Dictionary<string, string>();
                using (var SVCHelper = new ServiceHelper())
                {
                    try
                    {
                        List<ConfirmGUID_VM> GUID_in_list = Object_VM.GUID_in_list;

                        SVCHelper.BeginRequest();
                        SVCHelper.CreateToken("sc_hdr_in");
                        if (!string.IsNullOrEmpty(Object_VM.hdr_1))
                        {
                            SVCHelper.Add("hdr_1", Object_VM.hdr_1);
                        }
                        else
                        {
                            SVCHelper.Add("hdr_1", "");
                        }
                        SVCHelper.EndToken();

                        SVCHelper.CreateTokenArray("sc_ml_in");
                        for (int j = 0; j < GUID_in_list.Count; j++)
                        {
                            SVCHelper.BeginInstance();
                            // An empty or null GUID still produces an instance with guid_in "", so
                            // the array keeps one entry per input item, but that GUID is left out
                            // of the map. A GUID repeated in the list makes Dictionary.Add throw,
                            // which surfaces as the preparing-request exception.
                            if (!string.IsNullOrEmpty(GUID_in_list[j].tdlld_guid))
                            {
                                SVCHelper.Add("guid_in", GUID_in_list[j].tdlld_guid.ToString());
                                GUID_Task_Mapping.Add(GUID_in_list[j].tdlld_guid.ToString(), GUID_in_list[j].terminal_action.ToString());
                            }
                            else
                            {
                                SVCHelper.Add("guid_in", "");
                            }
                            SVCHelper.EndInstance();
                        }
                        SVCHelper.EndTokenArray();
                        SVCHelper.EndRequest();
                    }
                    catch (Exception ex)
                    {
                        // Request-building failures are rethrown as a new Exception whose text
                        // carries the original message.
                        throw new Exception("Exception In Preparing Request : " + ex.Message);
                    }

                    String JSONRequestBody = SVCHelper.GetRequest();
                    // Wraps the request JSON as a quoted string literal with its inner quotes
                    // backslash-escaped, so {"a":1} is sent as "{\"a\":1}".
                    JSONRequestBody = "\"" + JSONRequestBody.Replace("\"", "\\\"") + "\"";
                    
                      AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncConfirm_Manager.Execute_Sync_Confirmation_Service]: JsonRequest: " + JSONRequestBody);
                    // Component, activity, Ilbo and task come from the UI context, and the service
                    // name comes from the view model. Failures here are not wrapped and reach the
                    // caller unchanged.
                    String JSONResponseBody = await ServiceExecutor.Execute(ObjUIContext.Component, ObjUIContext.Activity, ObjUIContext.Ilbo, ObjUIContext.Task, Object_VM_Ref.ServiceName, JSONRequestBody);

                    try
                    {
                        SVCHelper.BeginResponse(JSONResponseBody);
                        if (SVCHelper.SetTokenPointer("sc_hdr_in"))
                        {
                            Object_VM.hdr_1 = (!string.IsNullOrEmpty(SVCHelper.Get("hdr_1").ToString())) ? SVCHelper.Get("hdr_1").ToString() : "";
                        }

                        if (SVCHelper.SetTokenPointer("sc_ml_out", true))
                        {
                            Object_VM.GUID_out_list.Clear();
                            for (int i = 0; i < SVCHelper.GetTokenArrayCount(); i++)
                            {
                                ConfirmGUID_VM ObjConfirmGUID_VM = new ConfirmGUID_VM();
                                ObjConfirmGUID_VM.tdlld_guid = (!string.IsNullOrEmpty(SVCHelper.Get("guid_out", i).ToString()))? SVCHelper.Get("guid_out", i).ToString():"";
                                ObjConfirmGUID_VM.Status = (!string.IsNullOrEmpty(SVCHelper.Get("status_d", i).ToString())) ? SVCHelper.Get("status_d", i).ToString() : "";
                                // The lookup uses the returned GUID. A GUID that was not sent, or
                                // an empty guid_out, is not a key, so the indexer throws
                                // KeyNotFoundException, which is reported as the
                                // assigning-response exception.
                                ObjConfirmGUID_VM.terminal_action = GUID_Task_Mapping[ObjConfirmGUID_VM.tdlld_guid];
                                Object_VM.GUID_out_list.Add(ObjConfirmGUID_VM);
                            }
                        } 
                        SVCHelper.EndResponse();

                        return Object_VM;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Exception In Assigning Response : " + ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
