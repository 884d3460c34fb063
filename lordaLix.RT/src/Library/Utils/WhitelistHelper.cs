using System;
using System.Collections.Generic;

namespace lordaLix.RT.Library.Utils
{
    /// <summary>
    /// The allow-list of addresses the app may call or show, kept in AppManager's BaseWhitelist
    /// (reset to about:blank and the app's storage folder whenever a new AppManager is made). An
    /// entry allows every address with the same scheme, host and port whose path starts with the
    /// entry's path; a file entry (file:///folder/) allows the local files under its folder.
    /// </summary>
    public static class WhitelistHelper
    {
        public static bool IsWhitelistURL(string url)
        {
            try
            {
                List<Uri> whitelist = AppManager.GetAppManager()?.BaseWhitelist;
                Uri target;
                if (whitelist == null || string.IsNullOrEmpty(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out target))
                {
                    return false;
                }
                foreach (Uri entry in whitelist)
                {
                    if (Matches(entry, target))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[WhitelistHelper.IsWhitelistURL] Exception ", ex);
            }
            AppManager.Timber?.Log(LogSeverity.WARN, "[WhitelistHelper.IsWhitelistURL] Not whitelisted: " + url);
            return false;
        }

        /// <summary>
        /// Adds each address (the discovery document's "Whitelist"); entries that are not absolute
        /// addresses are logged and skipped.
        /// </summary>
        public static void AddToWhitelist(string[] urls)
        {
            if (urls == null)
            {
                return;
            }
            foreach (string url in urls)
            {
                AddUrlToWhitelist(url);
            }
        }

        public static void AddUrlToWhitelist(string url)
        {
            try
            {
                List<Uri> whitelist = AppManager.GetAppManager()?.BaseWhitelist;
                Uri entry;
                if (whitelist != null && !string.IsNullOrEmpty(url) && Uri.TryCreate(url.Trim(), UriKind.Absolute, out entry))
                {
                    if (!whitelist.Contains(entry))
                    {
                        whitelist.Add(entry);
                    }
                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.WARN, "[WhitelistHelper.AddUrlToWhitelist] Not added: " + url);
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[WhitelistHelper.AddUrlToWhitelist] Exception ", ex);
            }
        }

        private static bool Matches(Uri entry, Uri target)
        {
            if (!string.Equals(entry.Scheme, target.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Addresses without a host part (about:blank) must match whole.
            if (!entry.IsFile && string.IsNullOrEmpty(entry.Host))
            {
                return string.Equals(entry.AbsoluteUri, target.AbsoluteUri, StringComparison.OrdinalIgnoreCase);
            }
            if (!string.Equals(entry.Host, target.Host, StringComparison.OrdinalIgnoreCase) || entry.Port != target.Port)
            {
                return false;
            }
            string path = entry.AbsolutePath;
            return path == "/" || target.AbsolutePath.StartsWith(path, StringComparison.OrdinalIgnoreCase);
        }
    }
}
