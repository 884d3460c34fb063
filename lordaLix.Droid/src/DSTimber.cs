/*
 * Android implementation of ITimber, registered with the Xamarin.Forms DependencyService, that
 * routes log calls by severity to logcat, RTLog, App Center crash reporting and snackbars. The
 * short overloads fill in Debug or Error and the default tag, then funnel into two core methods:
 * one for exceptions and one for plain messages. Each core method sets AppManager.Log_Severity to
 * a three-letter code before writing to RTLog. Each also gates Info on AppManager.DefLogInfo and
 * Debug on the app manager's debug option, and swallows any exception raised while logging.
 */
using System;
using System.Collections.Generic;
using static Xamarin.Essentials.Platform;
using Xamarin.Forms;
using lordaLix.RT;
using lordaLix.Droid.Library.Utils;
using lordaLix.RT.Native.Distribution;
using Android.Util;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.DSTimber))]
namespace lordaLix.Droid
{
    public class DSTimber : ITimber
    {
        /// <summary>
        /// Tag used by the overloads that take none. It goes to logcat and, in some paths, is
        /// prefixed to the RTLog text.
        /// </summary>
        private const string DEFAULT_TAG = "UnifyXamarin";
        /// <summary>
        /// Kept per instance; the exception-logging methods each fill and clear their own local
        /// dictionary of the same name for every call.
        /// </summary>
        Dictionary<string, string> dicto;
        public DSTimber()
        {
            dicto = new Dictionary<string, string>();
        }

        /// <summary>
        /// Formats the exception itself and logs it as an Error message through the string path.
        /// Unlike Log(severity, tag, Exception), it is therefore never sent to App Center.
        /// </summary>
        public void Log(Exception Ex)
        {
            String strExp = String.Format("Exception Occured \n Message :: {0} \n InnerException :: {1} \n Source :: {2}  \n StackTrace :: {3}", Ex.Message, Ex.InnerException, Ex.Source, Ex.StackTrace);
            Log(LogSeverity.Error, strExp);
        }

        /// <summary>
        /// Plain messages default to Debug, so they reach RTLog only when the debug option is on.
        /// </summary>
        public void Log(string msg)
        {
            Log(LogSeverity.Debug, msg);
        }

        public void Log(string tag, string msg)
        {
            Log(LogSeverity.Debug, tag, msg);
        }

        public void Log(LogSeverity severity, Exception Ex)
        {
            Log(severity, DEFAULT_TAG, Ex);
        }

        public void Log(LogSeverity severity, string msg)
        {
            Log(severity, DEFAULT_TAG, msg);
        }

        /// <summary>
        /// Exception path: the local dicto carries Userid (only when a user context exists), URL
        /// and TAG as App Center properties. Success and other unlisted severities fall through the
        /// switch and log nothing.
        /// </summary>
        public void Log(LogSeverity severity, string tag, Exception Ex)
        {
            var dicto = new Dictionary<string, string>();
            try
            {
                if (AppManager.GetAppManager() != null && AppManager.GetAppManager().GetUserContext() != null)
                {
                    dicto.Add("Userid", AppManager.GetAppManager().GetUserContext().User);
                }
                dicto.Add("URL", AppManager.SelectedServer?.base_url);
                dicto.Add("TAG", tag);
                // The text lists message, inner exception, source and stack trace on separate
                // lines. For every severity it is written to RTLog prefixed with the tag.
                String strExp = String.Format("Exception Occured \n Message :: {0} \n InnerException :: {1} \n Source :: {2}  \n StackTrace :: {3}", Ex.Message, Ex.InnerException, Ex.Source, Ex.StackTrace);
                switch (severity)
                {
                    case LogSeverity.Info:
                        if (AppManager.DefLogInfo)
                        {
                            AppManager.Log_Severity = "INF";
                            RTLog.WriteToLog(tag + strExp);
                        }
                        break;
                    // Error also goes to logcat at debug level and appends the device and network
                    // description from IAppDeviceInfo to the RTLog entry.
                    case LogSeverity.Error:
                        Android.Util.Log.Debug(tag, strExp);
                        AppManager.Log_Severity = "ERR";
                        RTLog.WriteToLog(tag + strExp 
                            + "\nDevice_NetWork Info :\n**************************\n" + DependencyService.Get<lordaLix.RT.Native.Utils.IAppDeviceInfo>().AppDeviceInfo() 
                            + "\n************************");
                        // A WebException is sent to App Center only when an HTTP response other
                        // than 400 Bad Request came back: a 500 is tracked, but a 400 or a failure
                        // with no response is not. A ValidationException is never tracked, while
                        // any other exception always is.
                        if (Ex is System.Net.WebException)
                        {
                            var response = ((System.Net.WebException)Ex).Response;
                            var httpResponse = response as System.Net.HttpWebResponse;
                            if (response != null && httpResponse != null && httpResponse.StatusCode != System.Net.HttpStatusCode.BadRequest)
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(Ex, dicto);
                        }
                        else if (!(Ex is lordaLix.RT.Library.Models.ValidationException))
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(Ex, dicto);
                        break;
                    case LogSeverity.Warn:
                        Android.Util.Log.Debug(tag, strExp);
                        AppManager.Log_Severity = "WRN";
                        RTLog.WriteToLog(tag + strExp);
                        break;
                    case LogSeverity.Debug:
                        if(AppManager.GetAppManager()?.GetDebugOption()??false)
                        {                       
                            AppManager.Log_Severity = "DBG";
                            RTLog.WriteToLog(tag + strExp);
                        }
                        break;
                }
                dicto.Clear();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the message as an Info snackbar without writing any log entry. A failure to show
        /// it is ignored.
        /// </summary>
        public void LogStringWithSnackBar(string msg)
        {
            try
            {
                SnackbarHelper.Show(LogSeverity.Info, msg);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same as the Info variant, but shown with LogSeverity.Success.
        /// </summary>
        public void LogStringWithSnackBar_Success(string msg)
        {
            try
            {
                SnackbarHelper.Show(LogSeverity.Success, msg);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Like the exception Log, but Error also shows Ex.Message in a snackbar and is tracked in
        /// App Center with no WebException or ValidationException filter. Warn and Debug write the
        /// text without the tag prefix, and Info is ignored.
        /// </summary>
        public void LogWithSnackBar(LogSeverity severity, string tag, Exception Ex)
        {
            var dicto = new Dictionary<string, string>();
            try
            {
                if (AppManager.GetAppManager() != null && AppManager.GetAppManager().GetUserContext() != null)
                {
                    dicto.Add("Userid", AppManager.GetAppManager().GetUserContext().User);
                }
                dicto.Add("URL", AppManager.SelectedServer?.base_url);
                dicto.Add("TAG", tag);
                String strExp = String.Format("Exception Occured \n Message :: {0} \n InnerException :: {1} \n Source :: {2}  \n StackTrace :: {3}", Ex.Message, Ex.InnerException, Ex.Source, Ex.StackTrace);
                switch (severity)
                {
                    case LogSeverity.Error:
                        Android.Util.Log.Debug(tag, strExp);
                        AppManager.Log_Severity = "ERR";
                        RTLog.WriteToLog(tag + strExp
                            + "\nDevice_NetWork Info :\n**************************\n" + DependencyService.Get<lordaLix.RT.Native.Utils.IAppDeviceInfo>().AppDeviceInfo()
                            + "\n************************");
                        SnackbarHelper.Show(severity, Ex.Message);
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(Ex, dicto);
                        break;
                    case LogSeverity.Warn:
                        Android.Util.Log.Debug(tag, strExp);
                        AppManager.Log_Severity = "WRN";
                        RTLog.WriteToLog(strExp);
                        break;
                    case LogSeverity.Debug:
                        if (AppManager.GetAppManager()?.GetDebugOption() ?? false)
                        {
                            AppManager.Log_Severity = "DBG";
                            RTLog.WriteToLog(strExp);
                        }
                        break;
                }
                dicto.Clear();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Message path: Error and Warn also go to logcat at debug level, and only Error appends
        /// device info. Success shows a snackbar and writes nothing to RTLog. No severity reaches
        /// App Center, and only Info prefixes the tag to the RTLog text.
        /// </summary>
        public void Log(LogSeverity severity, string tag, string msg)
        {
            try
            {
                switch (severity)
                {
                    case LogSeverity.Info:
                        if (AppManager.DefLogInfo)
                        {
                            AppManager.Log_Severity = "INF";
                            RTLog.WriteToLog(tag + msg);
                        }
                        break;
                    case LogSeverity.Error:
                        Android.Util.Log.Debug(tag, msg);
                        AppManager.Log_Severity = "ERR";
                        RTLog.WriteToLog(msg + "\nDevice_NetWork Info :\n**************************\n" 
                            + DependencyService.Get<lordaLix.RT.Native.Utils.IAppDeviceInfo>().AppDeviceInfo()
                            + "\n************************");
                        break;
                    case LogSeverity.Warn:
                        Android.Util.Log.Debug(tag, msg);
                        AppManager.Log_Severity = "WRN";
                        RTLog.WriteToLog(msg);
                        break;
                    case LogSeverity.Success:
                        SnackbarHelper.Show(severity, msg);
                        AppManager.Log_Severity = "SUC";
                        break;
                    case LogSeverity.Debug:
                        if(AppManager.GetAppManager()?.GetDebugOption()??false)
                        {
                            AppManager.Log_Severity = "DBG";
                            RTLog.WriteToLog(msg);
                        }                        
                        break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Direct App Center report that passes Dict through as the error's properties. Any failure
        /// of the call is ignored.
        /// </summary>
        public void TrackError(Exception Ex, Dictionary<string, string> Dict = null)
        {
            try
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(Ex, Dict);
            }
            catch (Exception) { }
        }

        public void Log(string msg, object v)
        {
        }
    }
}
