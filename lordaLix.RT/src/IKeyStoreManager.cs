/*
 * Declares keystore access: loading the keystore, storing and deleting account data, and reading a
 * named account property as a string.
 */
using Android.App;
using Java.Security;
using Java.Security.Spec;
using Javax.Crypto.Spec;
using System;
using Android.OS;
using Android.Content;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace lordaLix.RT
{
    public interface IKeyStoreManager
    {
        String Account_Store();
        void LoadKeystore(); 
        void DeleteAccountStore();
        String Get_AccountInfo(String property);
    }
}
