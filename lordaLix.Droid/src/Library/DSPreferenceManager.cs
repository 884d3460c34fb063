/*
 * Persists string key-value pairs for shared code in a private SharedPreferences file that the
 * constructor opens.
 */
using Android.Content;
using lordaLix.RT;
using System;
using System.Text;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.Library.DSPreferenceManager))]
namespace lordaLix.Droid.Library
{
    public class DSPreferenceManager:IPreferenceManager
    {
        ISharedPreferences pref;
        public DSPreferenceManager()
        {
            Init();
        }

        public void Init()
        {
            pref = Android.App.Application.Context.GetSharedPreferences("unify_userinfo", FileCreationMode.Private); 
        }

        public bool AddOrUpdate(string key, object value)
        {
            try
            {
                ISharedPreferencesEditor edit = pref.Edit();
                // Every value is stored as its ToString() text, so reads return strings whatever
                // type was written; a null value throws, is logged and gives false.
                edit.PutString(key, value.ToString());
                // Apply writes asynchronously, so true means the change was queued, not that it
                // reached disk.
                edit.Apply();
                return true;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, "[DSPreference][AddOrUpdate] Exception : " + ex.Message);
            }
            return false;
        }

        public object Get(string key)
        {
            string res =String.Empty;
            try
            {
                // A missing key yields an empty string; exceptions are rethrown, unlike the
                // writers, which log them and return false.
                res = pref.GetString(key,string.Empty);
            }
            catch (Exception ex)
            {
                throw ex;
                
            }
            return res;
        }

        public bool Remove(string Key)
        {
            try
            {
                ISharedPreferencesEditor edit = pref.Edit();
                edit.Remove(Key);
                edit.Apply();
                return true;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, "[DSPreference][Remove] Exception : " + ex.Message);
            }
            return false;
        }

        public bool RemoveAll()
        {
            try
            {
               // Removes each stored key in one edit; with no keys nothing is written and the
               // result is still true.
               var all= pref.All;
                if(all.Count>0) {
                    var edit = pref.Edit();
                    foreach(var kv in all)
                    {
                        edit.Remove(kv.Key);
                    }
                    edit.Apply();
                }
                return true;
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.Info, "[DSPreference][RemoveAll] Exception : " + ex.Message);
            }
            return false;
        }
    }
}
