/*
 * Loads a signed-in user's defaults (identity, roles with their OUs, and date and time patterns)
 * and the activity menu, either from the server's vwsecurityapi endpoints or from JSON saved in
 * AppManager.LastLoginDetails. What it parses is written into the user context and AppManager.
 * GetUserDefaults, GetBPCDetails and GetBPCDetails_OL each keep their raw response text in a
 * static field. UpdateLastLogin saves those three fields as the new last-login record, so it must
 * run after them to store the current session. LoadLastUserDefaults and LoadLastBPC rebuild the
 * same results from that saved record alone. Every member is static, so all callers share one copy
 * of this state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Jalvivex.Shared.Utils;
using lordaLix.RT.Library;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Library.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace lordaLix.RT
{
    /// <summary>
    /// Has no instance members, so the static fields below are shared by every caller, and a later
    /// call overwrites what an earlier one stored in them.
    /// </summary>
    public class SecurityHelper
    {
        #region Variables
        /// <summary>
        /// Holds the 'code' text of the menu response most recently parsed by GetBPCDetails,
        /// GetBPCDetails_OL or LoadLastBPC. Each of them throws when it equals 'unknown_failure',
        /// compared without regard to case.
        /// </summary>
        static string sService_Status=string.Empty;
        /// <summary>
        /// Filled only by FetchmHubBPC, one string per entry of 'acts'. Being an ArrayList, it
        /// holds them as object, so readers cast back to string. It is appended to and never
        /// cleared here.
        /// </summary>
        static ArrayList PBPCList = new ArrayList();
        /// <summary>
        /// Raw text from the last GetBPCDetails_OL run, stored even when parsing failed.
        /// UpdateLastLogin saves it as last_bpc, which LoadLastBPC and the cached branch of
        /// GetBPCDetails_OL read back.
        /// </summary>
        static String BPCResponseJson = "";
        /// <summary>
        /// Raw text from the last GetBPCDetails run, saved by UpdateLastLogin as online_bpc. A
        /// non-empty online_bpc is what sends both GetUserDefaults and GetBPCDetails down their
        /// cached branches on the next login.
        /// </summary>
        static String OnlineBPCResponseJson = "";
        /// <summary>
        /// Set by GetUserDefaults only after the whole response parsed without error.
        /// UpdateLastLogin saves it as last_user_defaults.
        /// </summary>
        static String UserDefaultsJson = "";
        #endregion

        #region Retrieve UserDefaults
        /// <summary>
        /// Returns the roles the user may choose, each with its OU list. As side effects it fills
        /// the context's User, Role, Ouinstance and Language, AppManager.UserDesc, AppManager's
        /// UserDefaultsResponse and the preference patterns Pref_Date, Pref_Time and Pref_DateTime.
        /// An empty response, malformed JSON or a missing 'userdef', 'roles' or 'userpref' section
        /// throws. So whenever the method returns normally, the collection is non-null.
        /// </summary>
        public static async Task<ObservableCollection<Role>> GetUserDefaults(int Exec_Mode = 0, bool Debug = false)
        {
            String sResponse = string.Empty;
            AppManager appManager = null;
            ObservableCollection<Role> RolesColl = null;

            try
            {
                appManager = AppManager.GetAppManager();
                // Context fields below are written as each property is found, so a response that
                // later fails, for example one with no 'roles', has already changed them.
                Context AuthContext = appManager.GetUserContext();
                
                // The cached branch is chosen by whether a saved online menu (online_bpc) exists,
                // yet it reads the saved user defaults. The null-conditional makes a missing
                // LastLoginDetails count as no cache. If last_user_defaults is empty here, the
                // server is not called and the method ends with the 'Not Returned' exception.
                if (!String.IsNullOrEmpty(AppManager.LastLoginDetails?.online_bpc)) //no user defaults json, offline scenario
                {
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetUserDefaults] DB call ");
                    sResponse = AppManager.LastLoginDetails.last_user_defaults;
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetUserDefaults] UserDefaults=" + sResponse);
                } 

                else if(WhitelistHelper.IsWhitelistURL(AppManager.SelectedServer.service_url))
                {
                    // A service_url S accepted by WhitelistHelper, with context Language 1, gives
                    // S + '/vwsecurityapi/me/allowedcontexts?LanguageId=1'. The language sent is
                    // the context's current one, read before this response can change it.
                    String url = AppManager.SelectedServer.service_url + "/vwsecurityapi/me/allowedcontexts?";
                    String data = "LanguageId=" + appManager.GetUserContext().Language.ToString();
                    HttpWebRequest request = WebRequest.Create(new Uri(url + data)) as HttpWebRequest;

                    request.Method = "GET";
                    request.Accept = "application/json";
                    // The Authorization value is TokenType and Accesstoken joined by one space.
                    request.Headers.Add("Authorization", AuthContext.TokenType + " " + AuthContext.Accesstoken);
                    // A correlation id from AppManager goes with each security call here except
                    // GetLanguages and FetchmHubBPC, which do not send one.
                    request.Headers.Add("X-Correlation-ID", AppManager.GetXCorrelationID());
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetUserDefaults] Server call");
                    // If this request raises a WebException, the first catch below rethrows it as
                    // a plain Exception carrying only its message.
                    sResponse = await HttpHelper.GetJsonResponseAsync(request);
                }
                else
                {
                    // With neither a cached record nor an allowed URL, this exception reaches the
                    // generic catch, which logs it at WARN and rethrows it.
                    throw new Exception("URL loading failed. Not Whitelisted");
                }
                
                if (!String.IsNullOrEmpty(sResponse))
                {
                    // UserDefaultsResponse is stored before parsing, so it holds this text even
                    // when parsing or a later check throws.
                    AppManager.GetAppManager().UserDefaultsResponse = sResponse;
                    // JObject.Parse throws on malformed text or on a top-level array. The generic
                    // catch logs that and rethrows it.
                    JObject parsedChildObject = JObject.Parse(sResponse);

                    AppManager.Timber.Log(LogSeverity.DEBUG, sResponse);

                    if (parsedChildObject != null)
                    {
                        // Every property lookup in this method ignores case, so 'UserId' or
                        // 'USERID' match as well.
                        if (parsedChildObject.GetValue("userid", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            AuthContext.User = parsedChildObject.GetValue("userid", StringComparison.OrdinalIgnoreCase).ToString();
                        }
                        
                        // Without 'userdesc', the display name falls back to AuthContext.User.
                        // That is the id just read or, when 'userid' was also absent, the value
                        // the context already held.
                        if (parsedChildObject.GetValue("userdesc", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            AppManager.UserDesc = parsedChildObject.GetValue("userdesc", StringComparison.OrdinalIgnoreCase).ToString();
                        }
                        else
                        {
                            AppManager.UserDesc = AuthContext.User;
                        }

                        // 'userdef' is required. Each of its three values is optional, and only a
                        // non-empty one replaces the context's current value.
                        if (parsedChildObject.GetValue("userdef", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            JObject UserDef = (JObject)parsedChildObject.GetValue("userdef", StringComparison.OrdinalIgnoreCase);

                            if (UserDef.GetValue("rn", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserDef.GetValue("rn", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                AuthContext.Role = UserDef.GetValue("rn", StringComparison.OrdinalIgnoreCase).ToString();
                            }

                            if (UserDef.GetValue("oid", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserDef.GetValue("oid", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                // Convert.ToInt32 turns text such as '12' into 12. Non-numeric
                                // text throws FormatException and a number beyond Int32 throws
                                // OverflowException. Either ends in the generic catch, with Role
                                // possibly already changed.
                                AuthContext.Ouinstance = Convert.ToInt32(UserDef.GetValue("oid", StringComparison.OrdinalIgnoreCase).ToString());
                            }

                            if (UserDef.GetValue("lid", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserDef.GetValue("lid", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                // The language is applied after this method's own request was
                                // sent, so it affects later calls. For example, GetBPCDetails
                                // sends LanguageId whenever Language is above zero.
                                AuthContext.Language = Convert.ToInt32(UserDef.GetValue("lid", StringComparison.OrdinalIgnoreCase).ToString());
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid Response - User Defaults Not Returned.");
                        }

                        // A 'roles' value that is not an array makes this cast throw
                        // InvalidCastException. An absent one gives null and leads to the 'Not
                        // Returned' exception below.
                        JArray RoleArray = (JArray)parsedChildObject.GetValue("roles", StringComparison.OrdinalIgnoreCase);

                        if (RoleArray != null)
                        {
                            // The collection exists only once 'roles' is present. An empty array
                            // yields an empty collection, which is returned as is.
                            RolesColl = new ObservableCollection<Role>();

                            for (int RoleArrayCount = 0; RoleArrayCount < RoleArray.Count; RoleArrayCount++)
                            {
                                // Each role entry must be a JSON object, or this cast throws.
                                JObject CurRole = (JObject)RoleArray[RoleArrayCount];

                                // 'ous' is optional per role. When it is absent, the role still
                                // gets an empty OU collection rather than null.
                                JArray OUArray = (JArray)CurRole.GetValue("ous", StringComparison.OrdinalIgnoreCase);

                                ObservableCollection<OU> OUs = new ObservableCollection<OU>();

                                if (OUArray != null)
                                {
                                    for (int OUArrayCount = 0; OUArrayCount < OUArray.Count; OUArrayCount++)
                                    {
                                        JObject CurOU = (JObject)OUArray[OUArrayCount];

                                        // An OU is added even when both 'd' and 'id' are missing
                                        // or empty, leaving those properties at whatever a new OU
                                        // holds.
                                        OU ou = new OU();

                                        if (CurOU.GetValue("d", StringComparison.OrdinalIgnoreCase) != null &&
                                            !string.IsNullOrEmpty(CurOU.GetValue("d", StringComparison.OrdinalIgnoreCase).ToString()))
                                        {
                                            ou.Description = CurOU.GetValue("d", StringComparison.OrdinalIgnoreCase).ToString();
                                        }

                                        if (CurOU.GetValue("id", StringComparison.OrdinalIgnoreCase) != null &&
                                            !string.IsNullOrEmpty(CurOU.GetValue("id", StringComparison.OrdinalIgnoreCase).ToString()))
                                        {
                                            ou.Id = CurOU.GetValue("id", StringComparison.OrdinalIgnoreCase).ToString();
                                        }

                                        OUs.Add(ou);
                                    }
                                }

                                // Roles keep the order of the 'roles' array, and each receives the
                                // OU collection built just above for it.
                                Role role = new Role();

                                if (CurRole.GetValue("n", StringComparison.OrdinalIgnoreCase) != null &&
                                    !string.IsNullOrEmpty(CurRole.GetValue("n", StringComparison.OrdinalIgnoreCase).ToString()))
                                {
                                    role.Name = CurRole.GetValue("n", StringComparison.OrdinalIgnoreCase).ToString();
                                }

                                if (CurRole.GetValue("d", StringComparison.OrdinalIgnoreCase) != null &&
                                    !string.IsNullOrEmpty(CurRole.GetValue("d", StringComparison.OrdinalIgnoreCase).ToString()))
                                {
                                    role.Description = CurRole.GetValue("d", StringComparison.OrdinalIgnoreCase).ToString();
                                }

                                role.OUList = OUs;

                                RolesColl.Add(role);
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid Response - User Defaults Not Returned.");
                        }

                        // 'userpref' is required. Without it the method throws, even though the
                        // context and roles have already been set.
                        if (parsedChildObject.GetValue("userpref", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            String dt_sep = String.Empty;
                            String dt_day = String.Empty;
                            String dt = String.Empty;
                            String dt_month = String.Empty;
                            String dt_year = String.Empty;
                            String tm_sep = String.Empty;
                            String tm = String.Empty;
                            String hr = String.Empty;
                            String min = String.Empty;
                            String sec = String.Empty;

                            // hasDateParts tracks whether all five date parts are present and hasTimeParts whether all
                            // five time parts are. Any missing part leaves the matching preference
                            // untouched rather than partly built.
                            bool hasDateParts = true;
                            bool hasTimeParts = true;

                            // A preference counts only when present and non-empty after ToString.
                            // Whitespace-only text still counts, and it trims to nothing when
                            // assembled below.
                            JObject UserPref = (JObject)parsedChildObject.GetValue("userpref", StringComparison.OrdinalIgnoreCase);

                            if (UserPref.GetValue("DateFmt", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("DateFmt", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                // DateFmt is a template whose '/', 'd', 'm' and 'y' characters are
                                // replaced below. Any other character stays as it is.
                                dt = UserPref.GetValue("DateFmt", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("DateSeptr", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("DateSeptr", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt_sep = UserPref.GetValue("DateSeptr", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("DayStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("DayStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt_day = UserPref.GetValue("DayStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("MonthStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("MonthStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt_month = UserPref.GetValue("MonthStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("YearStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("YearStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt_year = UserPref.GetValue("YearStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("TimeFmt", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("TimeFmt", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                tm = UserPref.GetValue("TimeFmt", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }

                            if (UserPref.GetValue("TimeSeptr", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("TimeSeptr", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                tm_sep = UserPref.GetValue("TimeSeptr", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }

                            if (UserPref.GetValue("HourStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("HourStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                hr = UserPref.GetValue("HourStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }

                            if (UserPref.GetValue("MinuteStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("MinuteStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                min = UserPref.GetValue("MinuteStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }

                            if (UserPref.GetValue("SecondStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("SecondStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                sec = UserPref.GetValue("SecondStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }
                            // Processing of Date
                            if (hasDateParts)
                            {
                                // Worked example: DateFmt 'd/m/y', DateSeptr '-', DayStyle 'dd',
                                // MonthStyle 'MM' and YearStyle 'yyyy' become 'd-m-y', then
                                // 'dd-m-y', then 'dd-MM-y', and finally 'dd-MM-yyyy'. Replace is
                                // ordinal and case-sensitive, so a 'D' or 'M' in the template is
                                // left alone.
                                dt = dt.Replace("/", dt_sep.Trim());
                                // The replacements run in this order, and each scans the text left
                                // by the ones before. So a DayStyle containing 'm' or 'y', or a
                                // MonthStyle containing 'y', is rewritten by the later steps. A
                                // template with two 'd' characters receives DayStyle twice.
                                dt = dt.Replace("d", dt_day.Trim());
                                dt = dt.Replace("m", dt_month.Trim());
                                dt = dt.Replace("y", dt_year.Trim());

                                // Pref_Date is set only when all five date values were present.
                                // Otherwise the user preferences keep their earlier date pattern.
                                AppManager.GetAppManager().GetUserPreferences().Pref_Date = dt;
                            }

                            // Processing of Time
                            if (hasTimeParts)
                            {
                                // TimeFmt is read only to decide hasTimeParts. Its value is overwritten here
                                // and the time pattern is built purely from the styles and
                                // separator. Example: HourStyle "HH", TimeSeptr ":", MinuteStyle
                                // "mm", SecondStyle "ss" gives "HH:mm:ss". The same separator is
                                // used twice, and seconds are always included.
                                tm = hr.Trim() + tm_sep.Trim() + min.Trim() + tm_sep.Trim() + sec.Trim();

                                // When any of the five time values is missing, Pref_Time keeps its
                                // earlier pattern.
                                AppManager.GetAppManager().GetUserPreferences().Pref_Time = tm;
                            }
                            // Processing of Date & Time
                            if (hasDateParts & hasTimeParts)
                            {
                                // The combined pattern is the date, one space, then the time, such
                                // as 'dd-MM-yyyy HH:mm:ss'. With plain booleans, the
                                // non-short-circuit & gives the same result as &&.
                                AppManager.GetAppManager().GetUserPreferences().Pref_DateTime = dt + " " + tm;
                            }

                        }
                        else
                        {
                            // Reached after the context, UserDesc and the role list were already
                            // built, none of which is undone.
                            throw new Exception("Invalid Response - User Defaults Not Returned.");
                        }
                    }
                }
                else
                {
                    // Reached when the chosen source, cache or server, gave empty text.
                    throw new Exception("Invalid Response - User Defaults Not Returned.");
                }
            }
            catch (WebException WebExcep)
            {
                // Only the message is kept. An exception thrown here does not pass through the
                // sibling catch below, so it is not logged.
                throw new Exception(WebExcep.Message);
            }
            catch (Exception ExcepData)
            {
                AppManager.Timber.Log(LogSeverity.WARN, ExcepData);
                // Logged at WARN and rethrown, so the lines after the try run only on success.
                throw ExcepData;
            }

            // UserDefaultsJson changes only here, after every required section parsed. A failed
            // call therefore leaves the previous text in place for UpdateLastLogin.
            UserDefaultsJson = sResponse;
            return RolesColl;
        }
        #endregion

        #region  Get BPC Details
        /// <summary>
        /// Builds the activity menu. Activities whose islpact is 1 go into the returned list, the
        /// rest go into AppManager.NLP_BPC_Details, and a default activity becomes
        /// AppManager.Default_BpcDetails. Errors are logged, not thrown, so the caller gets
        /// whatever was parsed before a failure, possibly nothing. When the selected server has
        /// entries in AI_List, the offline menu is appended to the same list afterwards.
        /// </summary>
        public static async Task<List<BPCDetails>> GetBPCDetails(String component, int Exec_Mode, bool FrmSwtchCtxt = false)
        {
            String sURL = String.Empty;
            String sResponse = String.Empty;
            List<BPCDetails> lstBPC = new List<BPCDetails>();
            BPC_VM _vm = new BPC_VM();

            try
            {
                Context AuthContext = AppManager.GetAppManager().GetUserContext();

                // Outside a context switch, a cached online menu is reused instead of calling the
                // server. A context switch always goes to the server so the menu matches the new
                // role or OU. A missing LastLoginDetails is treated as having no cached menu.
                if (!FrmSwtchCtxt && !String.IsNullOrEmpty(AppManager.LastLoginDetails?.online_bpc))// is relogin 
                {
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails] DB call");
                    // A cached menu goes through the same status check and parsing as a fresh
                    // server response.
                    sResponse = AppManager.LastLoginDetails.online_bpc;
                }
                else
                {
                    String data = String.Empty;

                    sURL = AppManager.SelectedServer.service_url + "/vwsecurityapi/me/menu?";

                    // For Language switch context we need to pass LID.
                    if (AppManager.isLanguageSwitch || AuthContext.Language > 0)
                    {
                        // Example: Role 'R1', Ouinstance 3 and Language 2 give
                        // 'Role=R1&OUId=3&LanguageId=2&ConfiguredAppName=' followed by
                        // AppConstants.DEP_APP_ID. With isLanguageSwitch set but Language 0,
                        // 'LanguageId=0' is still sent.
                        data = "Role=" + AuthContext.Role + "&OUId=" + AuthContext.Ouinstance.ToString() +
                               "&LanguageId=" + AuthContext.Language.ToString() + "&ConfiguredAppName=" + AppConstants.DEP_APP_ID;

                    }
                    else
                    {
                        // With no language switch and Language at zero or below, only role, OU and
                        // app name are sent.
                        data = "Role=" + AuthContext.Role + "&OUId=" + AuthContext.Ouinstance.ToString() + "&ConfiguredAppName=" + AppConstants.DEP_APP_ID;
                    }
                    // Added to either form, so the query always ends with
                    // '&FetchNonLeftPaneActivities=1'.
                    data += "&FetchNonLeftPaneActivities=1";

                    HttpWebRequest request = WebRequest.Create(new Uri(sURL + data)) as HttpWebRequest;

                    request.Method = "GET";
                    request.Accept = "application/json";
                    request.Headers.Add("Authorization", AuthContext.TokenType + " " + AuthContext.Accesstoken);
                    request.Headers.Add("X-Correlation-ID", AppManager.GetXCorrelationID());
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails] Server call");
                    // If this request fails, the WebException catch below logs it. The method
                    // still goes on to store the response and, when AI_List has entries, to fetch
                    // the offline menu.
                    sResponse = await HttpHelper.GetJsonResponseAsync(request);
                }
                if (!String.IsNullOrEmpty(sResponse))
                {
                    // Malformed JSON throws here. The generic catch logs it, and the online part
                    // of the list stays empty.
                    JObject parsedChildObject = JObject.Parse(sResponse);
                    JArray BPCGrpArray = new JArray();
                    JArray BPCNodesArray = new JArray();

                    if (parsedChildObject != null)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails] Response" + parsedChildObject.ToString());

                        if (parsedChildObject.GetValue("code", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            // The presence check and the read spell the name differently, but both
                            // ignore case, so they find the same property.
                            sService_Status = parsedChildObject.GetValue("Code", StringComparison.OrdinalIgnoreCase).ToString();
                        }
                        else
                        {
                            sService_Status = String.Empty;
                        }

                        // sService_Status is static. A response without "code" clears it, so the
                        // check below only reflects this response's status.
                        if (sService_Status.Equals("unknown_failure", StringComparison.OrdinalIgnoreCase))
                        {
                            // An 'unknown_failure' response without 'message' throws
                            // NullReferenceException on this line instead. Either way the generic
                            // catch logs it, and no online activities are added.
                            throw new Exception(parsedChildObject.GetValue("message", StringComparison.OrdinalIgnoreCase).ToString());
                        }

                        // A missing 'bpcresponse', or a 'bpc' that is absent or not an array, is
                        // only logged, and the online part of the list stays empty. A
                        // 'bpcresponse' that is not an object makes the cast below throw, which is
                        // also logged.
                        if (parsedChildObject.GetValue("bpcresponse", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            JObject OnlineBPCResponse = (JObject)parsedChildObject.GetValue("bpcresponse", StringComparison.OrdinalIgnoreCase);

                            if (OnlineBPCResponse != null)
                            {
                                if (OnlineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase) != null &&
                                    OnlineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase) is JArray)
                                {
                                    JArray BPCArrays = (JArray)OnlineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase);

                                    if (BPCArrays != null)
                                    {
                                        // The menu is three levels deep: each 'bpc' group holds a
                                        // 'component' array, each component holds an 'activity'
                                        // array, and each activity becomes one BPCDetails. A level
                                        // missing its array is skipped. Any element that is not a
                                        // JSON object fails the JObject loop cast and ends the
                                        // walk through the generic catch.
                                        foreach (JObject BPCGrpChild in BPCArrays)
                                        {
                                            BPCGrpArray = (JArray)BPCGrpChild.GetValue("component", StringComparison.OrdinalIgnoreCase);

                                            if (BPCGrpArray != null)
                                            {
                                                foreach (JObject BPCLsaChild in BPCGrpArray)
                                                {
                                                    if (BPCLsaChild!=null)
                                                    {
                                                        BPCNodesArray = (JArray)BPCLsaChild.GetValue("activity", StringComparison.OrdinalIgnoreCase);

                                                        if (BPCNodesArray!=null)
                                                        {
                                                            String actId = String.Empty;

                                                            foreach (JObject ActChild in BPCNodesArray)
                                                            {
                                                                // 'actid', 'actdesc', 'compname', 'ilbocode' and
                                                                // 'nodeid' are read without null checks. If one is
                                                                // missing, ToString on null throws and the generic
                                                                // catch logs it. Activities added before that stay
                                                                // in the lists, and the rest are dropped.
                                                                actId = ActChild.GetValue("actid", StringComparison.OrdinalIgnoreCase).ToString();

                                                                BPCDetails bpc = new BPCDetails();

                                                                bpc.ActivityCode = actId;
                                                                bpc.Activity = ActChild.GetValue("actdesc", StringComparison.OrdinalIgnoreCase).ToString();

                                                                // A JSON null for 'islpact' or 'isdefault' makes the
                                                                // explicit conversion throw, which also ends the
                                                                // walk.
                                                                if (ActChild.GetValue("islpact") != null)
                                                                {
                                                                    bpc.Islpact = (int)ActChild.GetValue("islpact", StringComparison.OrdinalIgnoreCase);
                                                                }
                                                                bpc.Icon = "";

                                                                if (ActChild.GetValue("isdefault", StringComparison.OrdinalIgnoreCase) != null)
                                                                {
                                                                    bpc.IsDefault = (Boolean)ActChild.GetValue("isdefault", StringComparison.OrdinalIgnoreCase);
                                                                }

                                                                // 'compname' comes from the enclosing component
                                                                // entry, so all activities of one component share
                                                                // it.
                                                                bpc.Component = BPCLsaChild.GetValue("compname", StringComparison.OrdinalIgnoreCase).ToString();

                                                                // Marks entries from the online menu.
                                                                // GetBPCDetails_OL and LoadLastBPC set true instead.
                                                                bpc.IsOffline = false;

                                                                // 'ilbocode' fills both Ilbo and the 'startui' entry
                                                                // of Typename below.
                                                                bpc.Ilbo = ActChild.GetValue("ilbocode", StringComparison.OrdinalIgnoreCase).ToString();
                                                                
                                                                // Builds a single-quoted, JSON-like descriptor.
                                                                // Example: nodeid 5, actid 'A1', compname 'C1',
                                                                // ilbocode 'U1' and actdesc 'Orders' give
                                                                // {'menuaction' : 'featured', 'data' : {'nodeid' :
                                                                // 5, 'usergroup' : 'A1', 'packagegroup' : 'C1',
                                                                // 'startui' : 'U1', 'aname' : 'A1', 'leaf' : true,
                                                                // 'aid' : 2, 'isedk' : false, 'desc' : 'Orders',
                                                                // 'quickcode' : ''} }. The nodeid text is inserted
                                                                // without quotes, and actid fills both 'usergroup'
                                                                // and 'aname'.
                                                                bpc.Typename = "{'menuaction' : 'featured', 'data' : {'nodeid' : " + ActChild.GetValue("nodeid", StringComparison.OrdinalIgnoreCase).ToString()
                                                                        + ", 'usergroup' : '" + actId + "', 'packagegroup' : '" + BPCLsaChild.GetValue("compname", StringComparison.OrdinalIgnoreCase)?.ToString()
                                                                        + "', 'startui' : '" + ActChild.GetValue("ilbocode", StringComparison.OrdinalIgnoreCase).ToString() + "', 'aname' : '" + actId
                                                                        + "', 'leaf' : true, 'aid' : 2, 'isedk' : false, 'desc' : '" + bpc.Activity + "', 'quickcode' : ''} }";

                                                                // The default is recorded before routing by islpact,
                                                                // so the default activity may be one that goes to
                                                                // NLP_BPC_Details. Each default found overwrites the
                                                                // previous one, so the last one wins.
                                                                if (bpc.IsDefault)
                                                                {
                                                                    AppManager.Timber.Log(LogSeverity.INFO, "Default BPC is true.!" + AppManager.UserDesc);
                                                                    AppManager.Default_BpcDetails = bpc;
                                                                }

                                                                // Only islpact 1 reaches the returned list. Zero,
                                                                // any other number, or an absent 'islpact' (which
                                                                // leaves Islpact at a new BPCDetails' value) sends
                                                                // the activity to NLP_BPC_Details. This method only
                                                                // appends to that collection.
                                                                if(bpc.Islpact==1)
                                                                {
                                                                    lstBPC.Add(bpc);
                                                                }
                                                                else
                                                                {
                                                                    AppManager.NLP_BPC_Details.Add(bpc);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        AppManager.Timber.Log(LogSeverity.INFO, "Invalid Response - BPC doesn't contain any Menu");
                                    }
                                }
                                else
                                {
                                    AppManager.Timber.Log(LogSeverity.INFO, "Invalid Response - BPC is Null.");
                                }
                            }
                            else
                            {
                                AppManager.Timber.Log(LogSeverity.INFO, "[SecurityHelper.GetBPCDetails] Invalid Response - No Child for BPCResponse.");
                            }
                        }
                        else
                        {
                            AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails] Invalid Response - Online BPCResponse is null.");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails] Invalid Response ");
                    }
                }
            }
            catch (WebException WebExcep)
            {
                // Logged and not rethrown. Execution continues below, so the response text is
                // still stored and the offline menu is still fetched.
                AppManager.Timber.Log(LogSeverity.ERROR, "[SecurityHelper.GetBPCDetails] Online BPC WebException", WebExcep);
            }
            catch (Exception Excep)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[SecurityHelper.GetBPCDetails] Online BPC Exception", Excep);
            }

            // Stored even after a failure, so it may hold empty text or a response that did not
            // parse. On the cached branch it is the old online_bpc written back unchanged.
            OnlineBPCResponseJson = sResponse;
            // This runs outside the try, so any exception here, including one from a null AI_List,
            // reaches the caller. The offline menu appends to the list already built, putting
            // online activities first.
            if(AppManager.SelectedServer.AI_List.Count>0)
            {
                await GetBPCDetails_OL(component, Exec_Mode, FrmSwtchCtxt, lstBPC);
            }
            return lstBPC;
        }
        #endregion

        #region Retrieval of Offline Context BPC
        /// <summary>
        /// Fetches the offline app's menu and appends its activities to the caller's list with
        /// IsOffline true, routing them by islpact as GetBPCDetails does. It differs in when it
        /// uses the cache and which app name it sends. Its raw text goes into BPCResponseJson, and
        /// its exceptions are logged, not thrown.
        /// </summary>
        private static async Task GetBPCDetails_OL(String component, int Exec_Mode, bool FrmSwtchCtxt, List<BPCDetails> lstBPC)
        {
            String sURL = String.Empty;
            String sResponse = String.Empty;
            BPC_VM _vm = new BPC_VM();

            AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails_OL] Making Offline  - BPC Call");
            try
            {
                Context AuthContext = AppManager.GetAppManager().GetUserContext();

                // The cache is chosen by AutoLogin outside a context switch, not by whether
                // last_bpc has content. An empty last_bpc skips parsing. A null LastLoginDetails
                // throws NullReferenceException, which the generic catch logs.
                if (!FrmSwtchCtxt && AppManager.AutoLogin)
                {
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails] DB call");
                    sResponse = AppManager.LastLoginDetails.last_bpc;
                }
                else
                {
                    String data = String.Empty;

                    sURL = AppManager.SelectedServer.service_url + "/vwsecurityapi/me/menu?";

                    // For Language switch context we need to pass LID.
                    if (AuthContext.Language > 0)
                    {
                        // Unlike the online request, isLanguageSwitch is not consulted, so
                        // LanguageId is sent only when Language is above zero. The app name is
                        // AppConstants.DEP_APP_ID_OFFLINE.
                        data = "Role=" + AuthContext.Role + "&OUId=" + AuthContext.Ouinstance.ToString() +
                               "&LanguageId=" + AuthContext.Language.ToString() + "&ConfiguredAppName=" + AppConstants.DEP_APP_ID_OFFLINE;
                    }
                    else
                    {
                        data = "Role=" + AuthContext.Role + "&OUId=" + AuthContext.Ouinstance.ToString() + "&ConfiguredAppName=" + AppConstants.DEP_APP_ID_OFFLINE;
                    }
                    data += "&FetchNonLeftPaneActivities=1";

                    HttpWebRequest request = WebRequest.Create(new Uri(sURL + data)) as HttpWebRequest;

                    request.Method = "GET";
                    request.Accept = "application/json";
                    request.Headers.Add("Authorization", AuthContext.TokenType + " " + AuthContext.Accesstoken);
                    request.Headers.Add("X-Correlation-ID", AppManager.GetXCorrelationID());
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails] Server call");
                    // A failed request is logged by the catches below, and nothing is appended to
                    // the caller's list.
                    sResponse = await HttpHelper.GetJsonResponseAsync(request);
                }
                if (!String.IsNullOrEmpty(sResponse))
                {
                    JObject parsedChildObject = JObject.Parse(sResponse);
                    JArray BPCGrpArray = new JArray();
                    JArray BPCNodesArray = new JArray();

                    if (parsedChildObject != null)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, parsedChildObject.ToString());

                        if (parsedChildObject.GetValue("code", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            // This writes the same static status as the online call, so after both
                            // have run it reflects this offline response.
                            sService_Status = parsedChildObject.GetValue("Code", StringComparison.OrdinalIgnoreCase).ToString();
                        }
                        else
                        {
                            sService_Status = String.Empty;
                        }

                        if (sService_Status.Equals("unknown_failure", StringComparison.OrdinalIgnoreCase))
                        {
                            // As online, a missing 'message' turns this into a
                            // NullReferenceException. Both are logged, and the caller's list keeps
                            // only the online activities.
                            throw new Exception(parsedChildObject.GetValue("message", StringComparison.OrdinalIgnoreCase).ToString());
                        }

                        if (parsedChildObject.GetValue("bpcresponse", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            JObject OfflineBPCResponse = (JObject)parsedChildObject.GetValue("bpcresponse", StringComparison.OrdinalIgnoreCase);
                            
                            if (OfflineBPCResponse != null)
                            {
                                if (OfflineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase) != null &&
                                    OfflineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase) is JArray)
                                {
                                    JArray BPCArrays = (JArray)OfflineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase);

                                    if (BPCArrays != null)
                                    {
                                        foreach (JObject BPCGrpChild in BPCArrays)
                                        {
                                            // Same three-level walk as online: groups, then
                                            // components, then activities.
                                            BPCGrpArray = (JArray)BPCGrpChild.GetValue("component", StringComparison.OrdinalIgnoreCase);

                                            if (BPCGrpArray != null)
                                            {
                                                foreach (JObject BPCLsaChild in BPCGrpArray)
                                                {
                                                    if (BPCLsaChild != null)
                                                    {
                                                        BPCNodesArray = (JArray)BPCLsaChild.GetValue("activity", StringComparison.OrdinalIgnoreCase);

                                                        if (BPCNodesArray != null)
                                                        {
                                                            String actId = String.Empty;

                                                            foreach (JObject ActChild in BPCNodesArray)
                                                            {
                                                                // The same fields are required as online. A missing
                                                                // one stops the walk with a logged exception, and
                                                                // activities already appended stay in the caller's
                                                                // list.
                                                                actId = ActChild.GetValue("actid", StringComparison.OrdinalIgnoreCase).ToString();

                                                                BPCDetails bpc = new BPCDetails();

                                                                bpc.ActivityCode = actId;
                                                                bpc.Activity = ActChild.GetValue("actdesc", StringComparison.OrdinalIgnoreCase).ToString();

                                                                if (ActChild.GetValue("isdefault", StringComparison.OrdinalIgnoreCase) != null)
                                                                {
                                                                    bpc.IsDefault = (Boolean)ActChild.GetValue("isdefault", StringComparison.OrdinalIgnoreCase);
                                                                }

                                                                if (ActChild.GetValue("islpact", StringComparison.OrdinalIgnoreCase) != null)
                                                                {
                                                                    bpc.Islpact = (int)ActChild.GetValue("islpact", StringComparison.OrdinalIgnoreCase);
                                                                }
                                                                bpc.Icon = "";

                                                                bpc.Component = BPCLsaChild.GetValue("compname", StringComparison.OrdinalIgnoreCase).ToString();

                                                                // Lets consumers of the combined list tell these
                                                                // entries apart from online ones.
                                                                bpc.IsOffline = true;
                                                                
                                                                bpc.Ilbo = ActChild.GetValue("ilbocode", StringComparison.OrdinalIgnoreCase).ToString();
                                                                // Typename has the same layout as online entries and
                                                                // does not record IsOffline.
                                                                bpc.Typename = "{'menuaction' : 'featured', 'data' : {'nodeid' : " + ActChild.GetValue("nodeid", StringComparison.OrdinalIgnoreCase).ToString()
                                                                        + ", 'usergroup' : '" + actId + "', 'packagegroup' : '" + BPCLsaChild.GetValue("compname", StringComparison.OrdinalIgnoreCase)?.ToString()
                                                                        + "', 'startui' : '" + ActChild.GetValue("ilbocode", StringComparison.OrdinalIgnoreCase).ToString() + "', 'aname' : '" + actId
                                                                        + "', 'leaf' : true, 'aid' : 2, 'isedk' : false, 'desc' : '" + bpc.Activity + "', 'quickcode' : ''} }";

                                                                if (bpc.IsDefault)
                                                                {
                                                                    // Not logged here, unlike the online path. Because
                                                                    // this loop runs after the online one, an offline
                                                                    // default replaces any default the online menu set.
                                                                    AppManager.Default_BpcDetails = bpc;
                                                                }

                                                                // Same routing as online: islpact 1 goes to the
                                                                // caller's list, anything else to
                                                                // AppManager.NLP_BPC_Details.
                                                                if (bpc.Islpact == 1)
                                                                {
                                                                    lstBPC.Add(bpc);
                                                                }
                                                                else
                                                                {
                                                                    AppManager.NLP_BPC_Details.Add(bpc);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails_OL]Offline Invalid Response - BPC doesn't contain any Menu");
                                    }
                                }
                                else
                                {
                                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails_OL]Invalid Response - BPC is Null.");
                                }
                            }
                            else
                            {
                                AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails_OL]Invalid Response - No Child for BPCResponse.");
                            }
                        }
                        else
                        {
                            // A missing 'bpcresponse' is logged at ERROR here but at DEBUG online.
                            // Neither path throws for it.
                            AppManager.Timber.Log(LogSeverity.ERROR, "[SecurityHelper.GetBPCDetails_OL] Invalid Response - BPCResponse is null.");
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.ERROR, "[SecurityHelper.GetBPCDetails_OL] Invalid Response");
                    }
                }
            }
            catch (WebException WebExcep)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[SecurityHelper.GetBPCDetails_OL] Offline BPC webException", WebExcep);
            }
            catch (Exception Excep)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[SecurityHelper.GetBPCDetails_OL] Offline BPC Exception", Excep);
            }
            // Runs after either catch, so the log and BPCResponseJson receive whatever text was
            // fetched, which is empty if the request failed before returning.
            AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetBPCDetails_OL] Response : " + sResponse);
            // When this method is not called because AI_List is empty, BPCResponseJson keeps its
            // earlier value, initially empty, and UpdateLastLogin saves that.
            BPCResponseJson = sResponse;
        }
        #endregion

        #region Fetch lordaLix BPC
        /// <summary>
        /// Downloads "lordaLix_bpc.json" from the given base URL, with no auth header. It appends each
        /// entry of "acts" to the static PBPCList as a string. The list is never cleared, so
        /// repeated calls add duplicates.
        /// </summary>
        public static async Task FetchmHubBPC(String baseUrl)
        {
            String sResponse = String.Empty;
            try
            {
                // baseUrl is not trimmed, so a baseUrl ending in '/' leaves two slashes before the
                // file name.
                String _SERVERURL = baseUrl + "/" + "lordaLix_bpc.json";

                AppManager.Timber.Log(LogSeverity.DEBUG, "sURL " + _SERVERURL);

                // Only the method is set. No Accept, Authorization or correlation header is sent.
                HttpWebRequest request = WebRequest.Create(new Uri(_SERVERURL)) as HttpWebRequest;
                request.Method = "GET";
                sResponse = await HttpHelper.GetJsonResponseAsync(request);

                AppManager.Timber.Log(LogSeverity.DEBUG, "FetchmHubBPC sResponse:" + sResponse);

                // Parse throws on malformed text, which the generic catch logs at WARN and
                // rethrows.
                JObject buff_nav_tree = JObject.Parse(sResponse);
                if (buff_nav_tree != null)
                {
                    // 'acts' is looked up with exact case, unlike the case-insensitive reads
                    // elsewhere. If it is absent, the cast yields null and foreach throws
                    // NullReferenceException. Items appended before a failure stay in PBPCList.
                    foreach (JToken child in (IEnumerable<JToken>)buff_nav_tree.GetValue("acts"))
                    {
                        // ToString on a JSON string gives its text without quotes. An object or
                        // array gives indented JSON text.
                        PBPCList.Add(child.ToString());
                    }
                }

            }
            catch (WebException WebExcep)
            {
                // Rethrown with the message only, and not logged.
                throw new Exception(WebExcep.Message);
            }
            catch (Exception ExcepData)
            {
                AppManager.Timber.Log(LogSeverity.WARN, ExcepData);
                throw ExcepData;
            }
        }

        #endregion

        #region Last Login User Defaults
        /// <summary>
        /// Synchronously parses the saved last_user_defaults into the context, roles and date and
        /// time patterns, with the same rules as GetUserDefaults. It does not read 'userdesc', so
        /// AppManager.UserDesc keeps its value, and it does not change UserDefaultsJson. Empty
        /// saved text or any missing required section throws.
        /// </summary>
        public static ObservableCollection<Role> LoadLastUserDefaults()
        {
            String sResponse = String.Empty;
            Context AuthContext = null;
            ObservableCollection<Role> RolesColl = null;

            try
            {
                AuthContext = AppManager.GetAppManager().GetUserContext();
                // A null LastLoginDetails throws NullReferenceException here, which the generic
                // catch logs at WARN and rethrows.
                sResponse = AppManager.LastLoginDetails.last_user_defaults; //No online.

                if (!String.IsNullOrEmpty(sResponse))
                {
                    // Set before parsing, so it keeps this text even if a required section turns
                    // out to be missing.
                    AppManager.GetAppManager().UserDefaultsResponse = sResponse;
                    JObject parsedChildObject = JObject.Parse(sResponse);

                    AppManager.Timber.Log(LogSeverity.DEBUG, sResponse);

                    if (parsedChildObject != null)
                    {
                        // Only the id is applied. No display-name fallback is set on this path.
                        if (parsedChildObject.GetValue("userid", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            AuthContext.User = parsedChildObject.GetValue("userid", StringComparison.OrdinalIgnoreCase).ToString();
                        }

                        // 'userdef' is required, and each of 'rn', 'oid' and 'lid' replaces the
                        // context value only when non-empty.
                        if (parsedChildObject.GetValue("userdef", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            JObject UserDef = (JObject)parsedChildObject.GetValue("userdef", StringComparison.OrdinalIgnoreCase);

                            if (UserDef.GetValue("rn", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserDef.GetValue("rn", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                AuthContext.Role = UserDef.GetValue("rn", StringComparison.OrdinalIgnoreCase).ToString();
                            }

                            if (UserDef.GetValue("oid", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserDef.GetValue("oid", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                // Text such as '7' gives 7. Non-numeric or out-of-range text
                                // throws, and Role may already have changed by then.
                                AuthContext.Ouinstance = Convert.ToInt32(UserDef.GetValue("oid", StringComparison.OrdinalIgnoreCase).ToString());
                            }

                            if (UserDef.GetValue("lid", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserDef.GetValue("lid", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                AuthContext.Language = Convert.ToInt32(UserDef.GetValue("lid", StringComparison.OrdinalIgnoreCase).ToString());
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid Response - User Defaults Not Returned.");
                        }

                        // Same rules as the online path: 'roles' is required, 'ous' is optional
                        // per role, and entries with empty fields are still added.
                        JArray RoleArray = (JArray)parsedChildObject.GetValue("roles", StringComparison.OrdinalIgnoreCase);

                        if (RoleArray != null)
                        {
                            RolesColl = new ObservableCollection<Role>();

                            for (int RoleArrayCount = 0; RoleArrayCount < RoleArray.Count; RoleArrayCount++)
                            {
                                JObject CurRole = (JObject)RoleArray[RoleArrayCount];

                                // An absent 'ous' leaves the role with an empty OU collection.
                                JArray OUArray = (JArray)CurRole.GetValue("ous", StringComparison.OrdinalIgnoreCase);

                                ObservableCollection<OU> OUs = new ObservableCollection<OU>();

                                if (OUArray != null)
                                {
                                    for (int OUArrayCount = 0; OUArrayCount < OUArray.Count; OUArrayCount++)
                                    {
                                        JObject CurOU = (JObject)OUArray[OUArrayCount];

                                        OU ou = new OU();

                                        if (CurOU.GetValue("d", StringComparison.OrdinalIgnoreCase) != null &&
                                            !string.IsNullOrEmpty(CurOU.GetValue("d", StringComparison.OrdinalIgnoreCase).ToString()))
                                        {
                                            ou.Description = CurOU.GetValue("d", StringComparison.OrdinalIgnoreCase).ToString();
                                        }

                                        if (CurOU.GetValue("id", StringComparison.OrdinalIgnoreCase) != null &&
                                            !string.IsNullOrEmpty(CurOU.GetValue("id", StringComparison.OrdinalIgnoreCase).ToString()))
                                        {
                                            ou.Id = CurOU.GetValue("id", StringComparison.OrdinalIgnoreCase).ToString();
                                        }

                                        // OUs keep their order from the saved array.
                                        OUs.Add(ou);
                                    }
                                }

                                Role role = new Role();

                                if (CurRole.GetValue("n", StringComparison.OrdinalIgnoreCase) != null &&
                                    !string.IsNullOrEmpty(CurRole.GetValue("n", StringComparison.OrdinalIgnoreCase).ToString()))
                                {
                                    role.Name = CurRole.GetValue("n", StringComparison.OrdinalIgnoreCase).ToString();
                                }

                                if (CurRole.GetValue("d", StringComparison.OrdinalIgnoreCase) != null &&
                                    !string.IsNullOrEmpty(CurRole.GetValue("d", StringComparison.OrdinalIgnoreCase).ToString()))
                                {
                                    role.Description = CurRole.GetValue("d", StringComparison.OrdinalIgnoreCase).ToString();
                                }

                                role.OUList = OUs;

                                RolesColl.Add(role);
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid Response - User Defaults Not Returned.");
                        }

                        // 'userpref' is required here too. Missing it throws after the context and
                        // roles were already set.
                        if (parsedChildObject.GetValue("userpref", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            String dt_sep = String.Empty;
                            String dt_day = String.Empty;
                            String dt = String.Empty;
                            String dt_month = String.Empty;
                            String dt_year = String.Empty;
                            String tm_sep = String.Empty;
                            String tm = String.Empty;
                            String hr = String.Empty;
                            String min = String.Empty;
                            String sec = String.Empty;

                            bool hasDateParts = true;
                            bool hasTimeParts = true;

                            JObject UserPref = (JObject)parsedChildObject.GetValue("userpref", StringComparison.OrdinalIgnoreCase);

                            if (UserPref.GetValue("DateFmt", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("DateFmt", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt = UserPref.GetValue("DateFmt", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("DateSeptr", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("DateSeptr", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt_sep = UserPref.GetValue("DateSeptr", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("DayStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("DayStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt_day = UserPref.GetValue("DayStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("MonthStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("MonthStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt_month = UserPref.GetValue("MonthStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("YearStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("YearStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                dt_year = UserPref.GetValue("YearStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasDateParts = false;
                            }

                            if (UserPref.GetValue("TimeFmt", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("TimeFmt", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                tm = UserPref.GetValue("TimeFmt", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }

                            if (UserPref.GetValue("TimeSeptr", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("TimeSeptr", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                tm_sep = UserPref.GetValue("TimeSeptr", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }

                            if (UserPref.GetValue("HourStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("HourStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                hr = UserPref.GetValue("HourStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }

                            if (UserPref.GetValue("MinuteStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("MinuteStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                min = UserPref.GetValue("MinuteStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }

                            if (UserPref.GetValue("SecondStyle", StringComparison.OrdinalIgnoreCase) != null &&
                                !string.IsNullOrEmpty(UserPref.GetValue("SecondStyle", StringComparison.OrdinalIgnoreCase).ToString()))
                            {
                                sec = UserPref.GetValue("SecondStyle", StringComparison.OrdinalIgnoreCase).ToString();
                            }
                            else
                            {
                                hasTimeParts = false;
                            }
                            // Processing of Date
                            if (hasDateParts)
                            {
                                // Example: DateFmt 'y/m/d', DateSeptr '.', DayStyle 'dd',
                                // MonthStyle 'MM' and YearStyle 'yyyy' become 'y.m.d', then
                                // 'y.m.dd', then 'y.MM.dd', and finally 'yyyy.MM.dd'.
                                dt = dt.Replace("/", dt_sep.Trim());
                                dt = dt.Replace("d", dt_day.Trim());
                                dt = dt.Replace("m", dt_month.Trim());
                                dt = dt.Replace("y", dt_year.Trim());

                                // Skipped when any date value is missing, keeping the previous
                                // Pref_Date.
                                AppManager.GetAppManager().GetUserPreferences().Pref_Date = dt;
                            }

                            // Processing of Time
                            if (hasTimeParts)
                            {
                                // Whitespace around each part is dropped, so HourStyle ' hh ',
                                // TimeSeptr ' : ', MinuteStyle 'mm' and SecondStyle 'ss' give
                                // 'hh:mm:ss'.
                                tm = hr.Trim() + tm_sep.Trim() + min.Trim() + tm_sep.Trim() + sec.Trim();

                                AppManager.GetAppManager().GetUserPreferences().Pref_Time = tm;
                            }
                            // Processing of Date & Time
                            if (hasDateParts & hasTimeParts)
                            {
                                // Set only when both halves were built. For example, 'yyyy.MM.dd'
                                // and 'hh:mm:ss' give 'yyyy.MM.dd hh:mm:ss'.
                                AppManager.GetAppManager().GetUserPreferences().Pref_DateTime = dt + " " + tm;
                            }

                        }
                        else
                        {
                            throw new Exception("Invalid Response - User Defaults Not Returned.");
                        }
                    }
                }
                else
                {
                    throw new Exception("Invalid Response - User Defaults Not Returned.");
                }
            }
            catch (WebException WebExcep)
            {
                throw new Exception(WebExcep.Message);
            }
            catch (Exception ExcepData)
            {
                AppManager.Timber.Log(LogSeverity.WARN, ExcepData);
                // Every failure reaches the caller, unlike GetBPCDetails and GetBPCDetails_OL,
                // which only log theirs.
                throw ExcepData;
            }

            // Reached only on success, and never null here because 'roles' is required.
            return RolesColl;
        }
        #endregion

        #region Last Login BPC
        /// <summary>
        /// Rebuilds a menu from the saved last_bpc text alone. Every activity goes into the
        /// returned list with IsOffline true: 'islpact' is not read, and nothing is added to
        /// NLP_BPC_Details. Empty saved text yields an empty list, while a missing 'bpcresponse',
        /// malformed JSON or an 'unknown_failure' code throws.
        /// </summary>
        public static List<BPCDetails> LoadLastBPC()
        {
            String sResponse = String.Empty;
            BPC_VM _vm = new BPC_VM();
            List<BPCDetails> lstBPC = new List<BPCDetails>();

            try
            {
                Context AuthContext = AppManager.GetAppManager().GetUserContext();

                // A null LastLoginDetails throws NullReferenceException here, which is logged at
                // WARN and rethrown.
                sResponse = AppManager.LastLoginDetails.last_bpc;
                if (!String.IsNullOrEmpty(sResponse))
                {
                    JObject parsedChildObject = JObject.Parse(sResponse);
                    JArray BPCGrpArray = new JArray();
                    JArray BPCNodesArray = new JArray();

                    if (parsedChildObject != null)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, parsedChildObject.ToString());

                        if (parsedChildObject.GetValue("code", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            sService_Status = parsedChildObject.GetValue("Code", StringComparison.OrdinalIgnoreCase).ToString();
                        }
                        else
                        {
                            sService_Status = String.Empty;
                        }

                        // This still writes the shared status, so after this call it reflects the
                        // saved response.
                        if (sService_Status.Equals("unknown_failure", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(parsedChildObject.GetValue("message", StringComparison.OrdinalIgnoreCase).ToString());
                        }

                        if (parsedChildObject.GetValue("bpcresponse", StringComparison.OrdinalIgnoreCase) != null)
                        {
                            JObject OfflineBPCResponse = (JObject)parsedChildObject.GetValue("bpcresponse", StringComparison.OrdinalIgnoreCase);

                            if (OfflineBPCResponse != null)
                            {
                                if (OfflineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase) != null &&
                                    OfflineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase) is JArray)
                                {
                                    JArray BPCArrays = (JArray)OfflineBPCResponse.GetValue("bpc", StringComparison.OrdinalIgnoreCase);

                                    if (BPCArrays != null)
                                    {
                                        foreach (JObject BPCGrpChild in BPCArrays)
                                        {
                                            BPCGrpArray = (JArray)BPCGrpChild.GetValue("component", StringComparison.OrdinalIgnoreCase);

                                            if (BPCGrpArray != null)
                                            {
                                                foreach (JObject BPCLsaChild in BPCGrpArray)
                                                {
                                                    if (BPCLsaChild != null)
                                                    {
                                                        BPCNodesArray = (JArray)BPCLsaChild.GetValue("activity", StringComparison.OrdinalIgnoreCase);

                                                        if (BPCNodesArray != null)
                                                        {
                                                            String actId = String.Empty;

                                                            foreach (JObject ActChild in BPCNodesArray)
                                                            {
                                                                // As in the live paths, a missing 'actid',
                                                                // 'actdesc', 'compname', 'ilbocode' or 'nodeid'
                                                                // throws. Here that exception reaches the caller.
                                                                actId = ActChild.GetValue("actid", StringComparison.OrdinalIgnoreCase).ToString();

                                                                BPCDetails bpc = new BPCDetails();

                                                                bpc.ActivityCode = actId;
                                                                bpc.Activity = ActChild.GetValue("actdesc", StringComparison.OrdinalIgnoreCase).ToString();

                                                                if (ActChild.GetValue("isdefault", StringComparison.OrdinalIgnoreCase) != null)
                                                                {
                                                                    // If no activity is marked default,
                                                                    // Default_BpcDetails keeps whatever an earlier call
                                                                    // set.
                                                                    bpc.IsDefault = (Boolean)ActChild.GetValue("isdefault", StringComparison.OrdinalIgnoreCase);
                                                                }
                                                                bpc.Icon = "";

                                                                bpc.Component = BPCLsaChild.GetValue("compname", StringComparison.OrdinalIgnoreCase).ToString();

                                                                bpc.IsOffline = true;
                                                                bpc.Ilbo = ActChild.GetValue("ilbocode", StringComparison.OrdinalIgnoreCase).ToString();
                                                                // Same Typename layout as the live paths, built from
                                                                // the same fields.
                                                                bpc.Typename = "{'menuaction' : 'featured', 'data' : {'nodeid' : " + ActChild.GetValue("nodeid", StringComparison.OrdinalIgnoreCase).ToString()
                                                                        + ", 'usergroup' : '" + actId + "', 'packagegroup' : '" + BPCLsaChild.GetValue("compname", StringComparison.OrdinalIgnoreCase)?.ToString()
                                                                        + "', 'startui' : '" + ActChild.GetValue("ilbocode", StringComparison.OrdinalIgnoreCase).ToString() + "', 'aname' : '" + actId
                                                                        + "', 'leaf' : true, 'aid' : 2, 'isedk' : false, 'desc' : '" + bpc.Activity + "', 'quickcode' : ''} }";

                                                                if (bpc.IsDefault)
                                                                {
                                                                    AppManager.Default_BpcDetails = bpc;
                                                                }

                                                                // Added without an islpact check, so activities that
                                                                // the live paths would route to NLP_BPC_Details
                                                                // appear in this list.
                                                                lstBPC.Add(bpc);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        AppManager.Timber.Log(LogSeverity.DEBUG, "Invalid Response - BPC doesn't contain any Menu");
                                    }
                                }
                                else
                                {
                                    AppManager.Timber.Log(LogSeverity.DEBUG, "Invalid Response - BPC is Null.");
                                }
                            }
                            else
                            {
                                AppManager.Timber.Log(LogSeverity.DEBUG, "Invalid Response - No Child for BPCResponse.");
                            }
                        }
                        else
                        {
                            // A missing 'bpcresponse' throws here, while the online and offline
                            // fetches only log it.
                            throw new Exception("Invalid Response - BPCResponse is null.");
                        }
                    }
                    else
                    {
                        throw new Exception("Invalid Response!");
                    }
                }
                else
                {
                    // An empty saved menu is not an error. The caller receives an empty list.
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.LoadLastBPC] Last Offline BPC is Empty!");
                }
            }
            catch (WebException WebExcep)
            {
                throw new Exception(WebExcep.Message);
            }
            catch (Exception ExcepData)
            {
                AppManager.Timber.Log(LogSeverity.WARN, ExcepData);
                throw ExcepData;
            }

            return lstBPC;
        }
        #endregion

        #region Update Last Logged in Details
        /// <summary>
        /// Saves the current session as the last-login record: the selected server, the three raw
        /// responses captured by GetUserDefaults, GetBPCDetails and GetBPCDetails_OL, and the UTC
        /// time. It does not check those fields, so empty or earlier values are saved as they
        /// stand. It needs to run after those calls for the record to match this session.
        /// </summary>
        public static async Task UpdateLastLogin()
        {
            try
            {
                // Starts from the existing record when there is one, and creates a new
                // LoginHistory otherwise.
                LoginHistory loginDetails = AppManager.LastLoginDetails;
                if (loginDetails == null)
                {
                    loginDetails = new LoginHistory();
                }
                loginDetails.server_id = AppManager.SelectedServer.id;
                loginDetails.app_root_folder = AppManager.SelectedServer.app_folder;
                AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.UpdateLastLogin] AppManager.SelectedServer.sencha_url : " + AppManager.SelectedServer.sencha_url);
                // Each field is assigned even when empty, so an empty capture replaces saved text.
                loginDetails.last_user_defaults = UserDefaultsJson;
                loginDetails.last_bpc = BPCResponseJson;
                loginDetails.online_bpc = OnlineBPCResponseJson;
                AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.UpdateLastLogin] loginDetails.online_bpc : " + BPCResponseJson);
                // Stored in UTC, independent of the device's time zone.
                loginDetails.last_login_time = DateTime.UtcNow;

                // A failure here propagates to the caller, and AppManager.LastLoginDetails is not
                // reassigned.
                await LocalDBHelper.ExecuteOnDBAsync(loginDetails, "INS_OFFLINE_LOGIN", null);

                // Reassigned only after the write completed, so later cached branches read the
                // record just saved.
                AppManager.LastLoginDetails = loginDetails;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Requests the language list from service_url + '/vwsecurityapi/languages' and returns the
        /// raw JSON text without parsing it. The request carries the Authorization header but no
        /// X-Correlation-ID.
        /// </summary>
        public static async Task<string> GetLanguages(string component, int Exec_Mode, bool FrmSwtchCtxt = false)
        {
            String sURL = String.Empty;
            String sResponse = String.Empty;
            
            try
            {
                Context AuthContext = AppManager.GetAppManager().GetUserContext();
                
                HttpWebRequest request = WebRequest.Create(new Uri(AppManager.SelectedServer.service_url + "/vwsecurityapi/languages")) as HttpWebRequest;

                request.Method = "GET";
                request.Accept = "application/json";

                request.Headers.Add("Authorization", AuthContext.TokenType + " " + AuthContext.Accesstoken);

                AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetLanguages] Request : " + sURL.ToString());
                AppManager.Timber.Log(LogSeverity.DEBUG, "[SecurityHelper.GetLanguages] Server call");
                // sResponse is assigned only when this call returns, so any failure leaves it
                // empty.
                sResponse = await HttpHelper.GetJsonResponseAsync(request);
                AppManager.Timber.Log(LogSeverity.DEBUG, "SecurityHelper.GetLanguages.Response" + sResponse);
            }
            catch (WebException WebExcep)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[SecurityHelper.GetLanguages] WebException", WebExcep);
            }
            catch (Exception Excep)
            {
                // Every failure is logged here and none is rethrown, so an empty string is what
                // callers get on failure.
                AppManager.Timber.Log(LogSeverity.ERROR, "[SecurityHelper.GetLanguages] Exception", Excep);
            }

            return sResponse;
        }
        #endregion

    }
}
