/*
 * Reads and deletes the app's single stored Xamarin.Auth account. Each public method first calls
 * LoadKeystore, whose GetSecureKey call creates a 256-bit AES key on first use and keeps it in
 * preferences under "CacheKey" as the keystore passphrase. Accounts are looked up with the app's
 * ApplicationInfo.Name as the service id, the store is opened with the same literal password each
 * time, and only the first match is used. Errors are logged and turned into null, an empty string
 * or no action, not thrown.
 */
using System;
using System.IO;
using System.Linq;
using lordaLix.RT;
using Xamarin.Auth;
using Android.Content;
using Java.Security;
using Javax.Crypto;
using Xamarin.Forms;
using lordaLix.RT.Native.Utils;
using Xamarin.Essentials;
using Android.Content.PM;

[assembly: Xamarin.Forms.Dependency(typeof(lordaLix.Droid.DSKeyStoreManager))]
namespace lordaLix.Droid
{
    public class DSKeyStoreManager : IKeyStoreManager
    {

        #region Account Store
        /// <summary>
        /// Returns the first matching account's string form, or null when there is no account or
        /// any step fails.
        /// </summary>
        public string Account_Store()
        {
            try
            {
                LoadKeystore();
                Android.Content.Context context = Android.App.Application.Context;
                Account myAccount = AccountStore.Create(context, "Y29tLnJhbWNvLnZ3LnVuaWZ5").FindAccountsForService(context.ApplicationInfo.Name).FirstOrDefault();

                if (myAccount != null)
                {
                    return myAccount.ToString();
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                AppManager.Timber?.Log(LogSeverity.Trace, "[DSKeyStoreManager] Account_Store" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads an empty default-type Java KeyStore with the passphrase and logs failures instead
        /// of throwing. Calling it also makes sure the passphrase exists in preferences.
        /// </summary>
        public void LoadKeystore()
        {            
            char[] passphrase = GetSecureKey(Android.App.Application.Context);
            KeyStore keyStore = KeyStore.GetInstance(KeyStore.DefaultType);
            KeyStore.PasswordProtection keyPassword = new KeyStore.PasswordProtection(passphrase);
            try
            {
                keyStore.Load(null, passphrase); //load key with optimal passphrase
            }
            catch (Exception e)
            {
                AppManager.Timber?.Log(LogSeverity.Trace, "[DSKeyStoreManager] LoadKeyStore Exception" + e.Message);
            }
            
        }

        private static char[] GetSecureKey(Context context)
        {
            string passphrase = string.Empty;            
            try
            {                
                // Returns the stored key once one is kept; if Get returns null, ToString throws and
                // the method returns an empty passphrase.
                if (!string.IsNullOrEmpty(AppManager.PrefManager.Get("CacheKey").ToString()))
                {
                    return AppManager.PrefManager.Get("CacheKey").ToString().ToCharArray();
                }
                // A 256-bit key is 32 bytes, so the Base64 passphrase below is 44 characters long.
                SecureRandom sr = new SecureRandom();
                KeyGenerator kg = KeyGenerator.GetInstance("AES");
                kg.Init(256, sr);
                var key = kg.GenerateKey();
                passphrase = Convert.ToBase64String(key.GetEncoded());
                // The generated key is kept, so later calls return the same passphrase.
                AppManager.PrefManager.AddOrUpdate("CacheKey", passphrase);
            }
            catch (Exception e)
            {
            }
            // If generation fails the passphrase stays empty. If only storing fails, the new key
            // is still returned for this call but is not kept.
            return passphrase.ToCharArray();
        }

        /// <summary>
        /// Removes only the first matching account. Errors are logged and swallowed.
        /// </summary>
        public void DeleteAccountStore()
        {            
            try
            {
                LoadKeystore();
                Context context = Android.App.Application.Context;
                AccountStore store = AccountStore.Create(context, "Y29tLnJhbWNvLnZ3LnVuaWZ5");
                Account myAccount = store.FindAccountsForService(context.ApplicationInfo.Name).FirstOrDefault();

                if (myAccount != null)
                {
                    store.Delete(myAccount, context.ApplicationInfo.Name);
                }
                // The kept key is removed even if no account was found, so the next load goes
                // through key generation again.
                AppManager.PrefManager.Remove("CacheKey");
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.Trace, "[DSKeyStoreManager]-DeleteAccountStore" + e.Message);
            }
        }

        /// <summary>
        /// Returns null when there is no account, and an empty string on any error, including a
        /// missing property key, so callers can tell the two cases apart.
        /// </summary>
        public string Get_AccountInfo(string property)
        {
            try
            {
                Account myAccount = new Account();
                LoadKeystore();
                myAccount = AccountStore.Create(Android.App.Application.Context, "Y29tLnJhbWNvLnZ3LnVuaWZ5").FindAccountsForService(Android.App.Application.Context.ApplicationInfo.Name).FirstOrDefault();
                if (myAccount != null)
                {
                    // "Username" (callers also write "UserName") is a fixed field on the account; any other name is looked up in
                    // Properties, and a missing key throws and ends up in the catch below.
                    return property.Equals("Username",StringComparison.OrdinalIgnoreCase) ? myAccount.Username : myAccount.Properties[property];
                }
                else
                {
                    return null;
                }
            }
            catch(Exception e)
            {
                AppManager.Timber?.Log(LogSeverity.Trace, "[DSKeyStoreManager] Get_AccountInfo" + e.Message);
                return string.Empty;
            }            
        }
        #endregion
    }
}
