/*
 * Converts between service JSON and sync view models. Each deserializer opens the JSON with
 * ServiceHelper's BeginResponse, moves to a named array token, reads fields by element index, then
 * calls EndResponse before the using block disposes the helper. Both deserializers let exceptions
 * reach the caller, while the serializer logs failures and returns an empty string, so callers
 * have to handle both styles.
 */
using lordaLix.RT.Library.Models;
using Newtonsoft.Json;
using System;

namespace lordaLix.RT.Library.AutoSync
{
    public class StandardTask_Manager
    {

        /// <summary>
        /// Builds a StandardTask_VM whose ActionCollection holds one StandardInstance_VM per
        /// element of the input's ActionCollection array. If that token is absent, the collection
        /// is left untouched.
        /// </summary>
        public static StandardTask_VM DeserializeInput(string InputJson)
        {
            var Object_VM = new StandardTask_VM();
            try
            {

                using (var SVCHelper = new ServiceHelper())
                {
                    SVCHelper.BeginResponse(InputJson);
                    if (SVCHelper.SetTokenPointer("ActionCollection", true))
                    {
                        Object_VM.ActionCollection.Clear();
                        for (int i = 0; i < SVCHelper.GetTokenArrayCount(); i++)
                        {
                            var ObjStandardInstance_VM = new StandardInstance_VM();
                            // Each field falls back through three keys in order: the plain name,
                            // then the MSTD_UL_ variant, then the MSTD_DL_ variant, and otherwise
                            // an empty string. For example, an element with only MSTD_DL_COMPONENT
                            // set to "Inv" gets Component "Inv", and one with none of the three
                            // keys gets "". The next two lines follow the same order with their
                            // own keys.
                            ObjStandardInstance_VM.Component = (SVCHelper.Get("Component", i) != null) ? SVCHelper.Get("Component", i).ToString() : (SVCHelper.Get("MSTD_UL_COMPONENT", i) != null) ? (SVCHelper.Get("MSTD_UL_COMPONENT", i) !=null) ? SVCHelper.Get("MSTD_UL_COMPONENT", i).ToString() : string.Empty : (SVCHelper.Get("MSTD_DL_COMPONENT", i) != null) ? (SVCHelper.Get("MSTD_DL_COMPONENT", i) != null) ? SVCHelper.Get("MSTD_DL_COMPONENT", i).ToString() : string.Empty : string.Empty;
                            ObjStandardInstance_VM.ServiceName = (SVCHelper.Get("ServiceName", i) != null) ? SVCHelper.Get("ServiceName", i).ToString() : (SVCHelper.Get("MSTD_UL_SERVICE", i) != null) ? (SVCHelper.Get("MSTD_UL_SERVICE", i) != null) ? SVCHelper.Get("MSTD_UL_SERVICE", i).ToString() : string.Empty : (SVCHelper.Get("MSTD_DL_SERVICE", i) != null) ? (SVCHelper.Get("MSTD_DL_SERVICE", i) != null) ? SVCHelper.Get("MSTD_DL_SERVICE", i).ToString() : string.Empty : string.Empty;
                            ObjStandardInstance_VM.TaskName = (SVCHelper.Get("TaskName", i) != null) ? SVCHelper.Get("TaskName", i).ToString() : (SVCHelper.Get("MSTD_UL_TASK", i) != null) ? (SVCHelper.Get("MSTD_UL_TASK", i) != null) ? SVCHelper.Get("MSTD_UL_TASK", i).ToString() : string.Empty : (SVCHelper.Get("MSTD_DL_TASK", i) != null) ? (SVCHelper.Get("MSTD_DL_TASK", i) != null) ? SVCHelper.Get("MSTD_DL_TASK", i).ToString() : string.Empty : string.Empty;
                            
                            Object_VM.ActionCollection.Add(ObjStandardInstance_VM);
                        }
                    }
                    SVCHelper.EndResponse();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Object_VM;
        }


        /// <summary>
        /// Builds a Download_VM whose ai_ml_out list holds one Download_Ml per element of the
        /// ai_ml_out array. The list is left as constructed when that token is absent.
        /// </summary>
        public static Download_VM Deserialize_DLoad_Output(string InputJson)
        {
            var Object_VM = new Download_VM ();
            try
            {

                using (var SVCHelper = new ServiceHelper())
                {
                    SVCHelper.BeginResponse(InputJson);
                    if (SVCHelper.SetTokenPointer("ai_ml_out", true))
                    {
                        Object_VM.ai_ml_out.Clear();
                        for (int i = 0; i < SVCHelper.GetTokenArrayCount(); i++)
                        {
                            var ObjDownload_Ml = new Download_Ml();
                            // Unlike in DeserializeInput, Get's result is not null-checked here,
                            // so a null value makes ToString throw and the exception reaches the
                            // caller.
                            ObjDownload_Ml.dwnld_type = (!string.IsNullOrEmpty(SVCHelper.Get("dwnld_type", i).ToString())) ? SVCHelper.Get("dwnld_type", i).ToString() : "";
                            // An empty seq_no becomes 0. Otherwise the text is parsed, so "12"
                            // gives 12, while non-numeric text throws a FormatException out to the
                            // caller.
                            ObjDownload_Ml.seq_no = (!string.IsNullOrEmpty(SVCHelper.Get("seq_no", i).ToString())) ? Convert.ToInt32(SVCHelper.Get("seq_no", i).ToString()) : 0;
                            ObjDownload_Ml.file_path = (!string.IsNullOrEmpty(SVCHelper.Get("file_path", i).ToString())) ? SVCHelper.Get("file_path", i).ToString() : "";
                            Object_VM.ai_ml_out.Add(ObjDownload_Ml);
                        }
                    }
                    SVCHelper.EndResponse();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Object_VM;
        }

        /// <summary>
        /// Serializes the whole Download_VM with Newtonsoft.Json. On any exception it logs a
        /// warning and returns an empty string instead of throwing.
        /// </summary>
        public static string Serialize_Dload_VM(Download_VM Object_VM)
        {
            string Output = string.Empty;
            try
            {
                Output = Newtonsoft.Json.JsonConvert.SerializeObject(Object_VM);

            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.WARN, "[StandardTask_Manager][Serialize_Dload_VM]" + ex.Message);
            }
            return Output;
        }

    }
}
