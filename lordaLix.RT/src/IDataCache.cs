/*
 * Declares storing and fetching cached strings keyed by activity, UI and control, with inserts
 * reporting success as a bool.
 */
using System.Collections.Generic;

namespace lordaLix.RT
{
    public interface IDataCache
    {
        bool InsertCacheData(string activity, string ui, string control, string cache_data);

        List<string> GetCachedData(string activity, string ui,string control);
    }
}
