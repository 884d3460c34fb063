/*
 * Declares the logging severities, where several alias names share each level, and the logging
 * contract the library calls, with overloads that combine severity, message, tag and exception,
 * plus snackbar and error-tracking variants.
 */
using System;
using System.Collections.Generic;

namespace lordaLix.RT
{
    /// <summary>
    /// Severity levels passed to the logger.
    /// </summary>
    public enum LogSeverity
    {
        /// <summary>
        /// WARN is 0, so a default LogSeverity reads as a warning.
        /// </summary>
        WARN, DEBUG, ERROR, SUCCESS, INFO,
        /// <summary>
        /// Aliases share values, e.g. Trace == DEBUG, so comparisons cannot tell them apart.
        /// </summary>
        Warn = WARN, Warning = WARN, Debug = DEBUG, debug = DEBUG, Trace = DEBUG, TRACE = DEBUG, Verbose = DEBUG, Error = ERROR, error = ERROR, Critical = ERROR, Success = SUCCESS, Info = INFO
    }

    /// <summary>
    /// Logging contract used across the library, including snackbar display and error tracking.
    /// </summary>
    public interface ITimber
    {

        void Log(Exception ex);
        void Log(string msg);
        void Log(string tag, string msg);
        void Log(LogSeverity Severity, string Message);
        void Log(LogSeverity severity, Exception ex);
        /// <summary>
        /// A call like Log(severity, "x") binds to the two-argument overload, not this one.
        /// </summary>
        void Log(LogSeverity severity, string msg, string tag = null);
        /// <summary>
        /// A literal null third argument matches both this and the tag overload, so it needs a
        /// cast.
        /// </summary>
        void Log(LogSeverity severity, string msg, Exception ex);
        void LogWithSnackBar(LogSeverity severity, string msg, Exception ex);
        void LogStringWithSnackBar(String msg);
        void LogStringWithSnackBar_Success(String msg);
        void TrackError(Exception Ex, Dictionary<String, String> Dict = null);
    }
}
