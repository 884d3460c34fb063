/*
 * Builds a JSON service request step by step, sends it through ServiceExecutor.Execute, and reads
 * values out of the JSON reply. Every method shares two cursors. JToken is the current object that
 * Add writes to and Get reads from. JTokenArray is the current array that BeginInstance appends to
 * and that indexed Get reads from. A request is built with BeginRequest, then CreateToken or
 * CreateTokenArray with BeginInstance and Add and the matching End calls, then EndRequest;
 * ExecuteService sends it and parses the reply into JResponse, and SetTokenPointer moves the
 * cursors onto parts of that reply before Get is called.
 */
using System;
using System.Threading.Tasks;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Library.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lordaLix.RT
{
    public class ServiceHelper : IDisposable
    {
        /// <summary>
        /// Root of the request being built; BeginRequest replaces it, so any tokens created earlier
        /// are discarded.
        /// </summary>
        protected JObject JRequest;
        /// <summary>
        /// Current object cursor. This field has the same name as the Newtonsoft JToken type, so
        /// code here that uses JToken means this field.
        /// </summary>
        protected JObject JToken;
        /// <summary>
        /// Parsed reply, set by ExecuteService or BeginResponse and read by SetTokenPointer and
        /// GetTokenArrayCount(string).
        /// </summary>
        protected JObject JResponse;
        protected JArray JTokenArray;
        protected const string sContext = "context";
        protected const string sUIContext = "uicontext";
        protected const string sActivity = "activity";
        protected const string sUI = "ui";
        protected const string sTask = "task";
        protected const int iExec_Mode = 0; //Enums.ExecutionMode.ONLINE
        /// <summary>
        /// sJsonIn holds the serialized request; after ExecuteService it holds the quoted string
        /// form that was actually sent.
        /// </summary>
        protected string sJsonIn = string.Empty, sJsonOut = string.Empty;
        /// <summary>
        /// Both values are kept from the last reply that had these keys; a reply without them
        /// leaves the earlier values in place.
        /// </summary>
        protected string sRequestId = string.Empty, sService_Status = string.Empty;

        public ServiceHelper()
        {
        }

        // Explicit Reset the structure
        public void BeginRequest()
        {
            try
            {
                JRequest = new JObject();

                //Create Context
                JObject jContext = new JObject();
                Context ctx = AppManager.GetAppManager().GetUserContext();
                jContext.Add("ou", ctx.Ouinstance);
                jContext.Add("role", ctx.Role);
                jContext.Add("languageid", ctx.Language);

                JRequest.Add(sContext, jContext);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds an empty object under Token at the top level and makes it the current object.
        /// JObject.Add throws if Token already exists in the request, so each top-level name can be
        /// created only once per request.
        /// </summary>
        public void CreateToken(string Token, int Seq = 0)
        {
            try
            {
                JObject jObject = new JObject();
                JRequest.Add(Token, jObject);
                JToken = jObject;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Nests the new object under an existing top-level object named Parent. When Parent is
        /// absent, the object still becomes current but is attached nowhere, so values added to it
        /// are not sent; a Parent that is an array makes the cast throw.
        /// </summary>
        public void CreateToken(string Token, string Parent)
        {
            try
            {
                JObject jObject = new JObject();
                if (JRequest.GetValue(Parent) != null)
                {
                    ((JObject)JRequest.GetValue(Parent)).Add(Token, jObject);
                }
                JToken = jObject;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes a string property into the current object, which CreateToken, BeginInstance or
        /// SetTokenPointer must have set; with no current object the call throws. A repeated Key in
        /// the same object also throws.
        /// </summary>
        public void Add(string Key, string Value, string Datatype = null, int Seq = 0)
        {
            try
            {
                JToken.Add(new JProperty(Key, Value));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clears both cursors, so it also closes any array that is still open.
        /// </summary>
        public void EndToken()
        {
            try
            {
                JToken = null;
                JTokenArray = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds an empty array under Token at the top level and makes it the current array; rows
        /// are then added with BeginInstance.
        /// </summary>
        public void CreateTokenArray(string Token, int Seq = 0)
        {
            try
            {
                JArray jArray = new JArray();
                JRequest.Add(Token, jArray);
                JTokenArray = jArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// As with the object form, a missing Parent leaves the new array current but detached from
        /// the request.
        /// </summary>
        public void CreateTokenArray(string Token, string Parent)
        {
            try
            {
                JArray jArray = new JArray();
                if (JRequest.GetValue(Parent) != null)
                {
                    ((JObject)JRequest.GetValue(Parent)).Add(Token, jArray);
                }
                JTokenArray = jArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends a new object to the current array and makes it current, so the Add calls that
        /// follow fill one row; this throws when no array is current.
        /// </summary>
        public void BeginInstance()
        {
            try
            {
                JObject jObject = new JObject();
                JTokenArray.Add(jObject);
                JToken = jObject;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clears only the object cursor and keeps the array open for the next BeginInstance.
        /// </summary>
        public void EndInstance()
        {
            try
            {
                JToken = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void EndTokenArray()
        {
            try
            {
                JTokenArray = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Serializes the whole request without indentation into sJsonIn, where GetRequest reads
        /// it.
        /// </summary>
        public void EndRequest()
        {
            try
            {
                sJsonIn = JRequest.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GetRequest()
        {
            return sJsonIn;
        }

        public string GetResponse()
        {
            return sJsonOut;
        }

        /// <summary>
        /// Sends either JsonIn or the built request, then processes the reply. The service name
        /// comes from the user context, and Component, Activity, Ilbo and Task come from UIContext.
        /// The iExec_Mode constant is passed to Execute instead of the Exec_Mode argument.
        /// </summary>
        public async Task ExecuteService(UIContext UIContext, int Exec_Mode = 0, bool Debug = false, string JsonIn = "")
        {
            try
            {
                #region JsonIn
                // The uicontext section is filled only when a uicontext token was created during
                // building; otherwise the UIContext values go only into the Execute call.
                if (string.IsNullOrEmpty(JsonIn))
                {
                    //Create UI Context
                    if (UIContext != null)
                    {
                        JObject jObject = (JObject)JRequest.GetValue(sUIContext);
                        if (jObject != null)
                        {
                            jObject.Add(sActivity, UIContext.Activity);
                            jObject.Add(sUI, UIContext.Ilbo);
                            jObject.Add(sTask, UIContext.Task);
                        }
                    }
                    
                    sJsonIn = JRequest.ToString(Newtonsoft.Json.Formatting.None);
                }
                else
                {
                    sJsonIn = JsonIn;
                }
                // Wraps the JSON text as a JSON string literal by quoting and escaping it, so
                // {"a":1} is sent as "{\"a\":1}".
                sJsonIn = JsonConvert.ToString(sJsonIn);
                #endregion
                
                sJsonOut = await ServiceExecutor.Execute(UIContext.Component, UIContext.Activity, UIContext.Ilbo, UIContext.Task,
                  AppManager.GetAppManager().GetUserContext().Servicename
                  , sJsonIn, iExec_Mode, Debug);

                #region JsonOut
                // An empty reply, which Execute returns after non-web failures, skips all response
                // handling.
                if (!string.IsNullOrEmpty(sJsonOut))
                {
                    // JObject.Parse throws if the reply is not a JSON object, and that exception
                    // propagates.
                    JResponse = JObject.Parse(sJsonOut);
                    if (JResponse != null)
                    {
                        if (JResponse.GetValue("requestid", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            sRequestId = JResponse.GetValue("requestid", StringComparison.OrdinalIgnoreCase).ToString();
                        }

                        if (JResponse.GetValue("status", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            sService_Status = JResponse.GetValue("status", StringComparison.OrdinalIgnoreCase).ToString();
                        }

                        // Status names are compared ignoring case; a status that is neither
                        // failure nor success is accepted without any message.
                        if (sService_Status.Equals("service_failure", StringComparison.OrdinalIgnoreCase))
                        {
                            JObject jObject = (JObject)JResponse.GetValue("exception", StringComparison.OrdinalIgnoreCase);
                            string sError = "";
                            if (jObject != null)
                            {
                                IMessage objMsg = AppManager.GetAppManager().GetMessageObject();
                                string sCode = jObject["error"] != null ? jObject["error"].ToString() : "";
                                sError = jObject["error_description"] != null ? jObject["error_description"].ToString() : "";
                                string sStack = jObject["stack"] != null ? jObject["stack"].ToString() : "";


                                // An expired access token code replaces the server text with a
                                // relogin message, which is both shown and thrown.
                                if (sCode.Equals("expired_accesstoken", StringComparison.OrdinalIgnoreCase))
                                {
                                    sError = "Token Expired.Please Login Again!";
                                }
                                objMsg.Add(sService_Status, sError, sStack, sCode, "Stop");                               
                            }
                            // Thrown even when the exception object is missing; in that case the
                            // message is empty and nothing was added to the message object.
                            throw new Exception(sError);
                        }
                        else if (sService_Status.Equals("service_success", StringComparison.OrdinalIgnoreCase))
                        {
                            JArray jInformations = (JArray)JResponse.GetValue("informations", StringComparison.OrdinalIgnoreCase);
                            if (jInformations != null)
                            {
                                IMessage objMsg = AppManager.GetAppManager().GetMessageObject();
                                string sCode = string.Empty;
                                string sError = string.Empty;
                                string sStack = string.Empty;
                                // Each informational entry is queued with the Continue action,
                                // with its error_description passed as both the text and the code
                                // and with an empty stack.
                                foreach (JObject jMessage in jInformations)
                                {
                                    sError = jMessage["error_description"] != null ? jMessage["error_description"].ToString() : "";
                                    objMsg.Add(sService_Status, sError, sStack, sError, "Continue");
                                }
                                return;
                            }
                        }
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads a reply that was already received so it can be read; a null or empty string leaves
        /// the previous JResponse in place.
        /// </summary>
        public void BeginResponse(string response = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(response))
                {
                    JResponse = JObject.Parse(response);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Points the cursors at a top-level reply member, found ignoring case, and returns whether
        /// it exists. An object becomes JToken, or a one-element JTokenArray when IsMulti is true.
        /// An array becomes JTokenArray, or its first element becomes JToken when IsMulti is false,
        /// which throws on an empty array. Any other value type returns true but moves no cursor.
        /// </summary>
        public bool SetTokenPointer(string Token, bool IsMulti = false)
        {
            bool bIsTokenExists = false;
            try
            {
                if ((JResponse != null) && (JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase) != null))
                {
                    bIsTokenExists = true;
                    if (JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase) is JObject)
                    {
                        if (IsMulti == false)
                        {
                            JToken = (JObject)JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase);
                        }
                        else
                        {
                            JTokenArray = new JArray();
                            JTokenArray.Add(JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                    else if (JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase) is JArray)
                    {
                        if (IsMulti == true)
                        {
                            JTokenArray = (JArray)JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase);
                        }
                        else
                        {
                            JToken = (JObject)((JArray)JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase))[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bIsTokenExists;
        }

        public object Get(string Key)
        {
            try
            {
                // Returns the matching JSON value, or null when the key is absent; only a failure,
                // such as having no current object, gives string.Empty.
                return JToken.GetValue(Key, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "ServieHelper.Get" + ex.Message);
                return string.Empty;
            }
        }

        // returns the records directly taking the Index value and the Key Name
        public object Get(string Key, int Index)
        {
            try
            {
                // An index outside the array, or a row that is not an object, is logged and gives
                // string.Empty.
                return ((JObject)JTokenArray[Index]).GetValue(Key, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, $"{nameof(ServiceHelper)}.{nameof(ServiceHelper.Get)}" + ex.Message);
                return string.Empty;
            }
        }

        public int GetTokenArrayCount()
        {
            try
            {
                // Returns 0 when no array is current, because the null access is caught below.
                return JTokenArray.Count;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, $"{nameof(ServiceHelper)}.{nameof(ServiceHelper.GetTokenArrayCount)}" + ex.Message);
                return 0;
            }
        }

        public int GetTokenArrayCount(string Token)
        {
            int iCount = 0;

            try
            {
                // Counts a top-level reply array without moving the cursors; a non-array member or
                // a missing key gives 0, and a missing reply is caught and also gives 0.
                if (JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase) is JArray)
                {
                    iCount = ((JArray)JResponse.GetValue(Token, StringComparison.OrdinalIgnoreCase)).Count;
                }

                return iCount;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, $"{nameof(ServiceHelper)}.{nameof(ServiceHelper.GetTokenArrayCount)}" + ex.Message);
                return iCount;
            }
        }

        public void EndResponse()
        {
        }

        public void Dispose()
        {            
        }
    }
}
