/*
 * Declares key-value preference storage with init, add-or-update, get, single removal and bulk
 * removal, each removal reporting success.
 */
using System;

namespace lordaLix.RT
{
    public interface IPreferenceManager
    {
        void Init();
        bool AddOrUpdate(string key, Object value);
        Object Get(string key);
        bool Remove(string Key);
        bool RemoveAll();
    }
}
