// Stand-in for Xamarin.Auth: AccountStore. AccountStore.Create(context, password) opens one store file in the
// app-data folder; the accounts in it are kept per service id. The store is bound to the password it was first
// written with: opening it with another password fails, as a keystore does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Android.Content;

namespace Xamarin.Auth
{
    public abstract class AccountStore
    {
        public abstract IEnumerable<Account> FindAccountsForService(string serviceId);

        public abstract void Save(Account account, string serviceId);

        public abstract void Delete(Account account, string serviceId);

        /// <summary>
        /// The context is ignored in this stub, and the file is found through Xamarin.Essentials
        /// instead. Xamarin.Auth on Android opens its password-protected store through the context.
        /// </summary>
        public static AccountStore Create(Context context, string password) => new FileAccountStore(password);
    }

    internal sealed class FileAccountStore : AccountStore
    {
        static readonly object gate = new object();

        sealed class StoredAccount
        {
            public string ServiceId { get; set; }
            public string Username { get; set; }
            public Dictionary<string, string> Properties { get; set; }
        }

        sealed class StoreFile
        {
            public string PasswordHash { get; set; }
            public List<StoredAccount> Accounts { get; set; } = new List<StoredAccount>();
        }

        readonly string passwordHash;

        public FileAccountStore(string password)
        {
            passwordHash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)));
            lock (gate)
            {
                Load();
            }
        }

        static string FilePath => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "xamarin.auth.accounts.json");

        StoreFile Load()
        {
            if (!File.Exists(FilePath))
                return new StoreFile { PasswordHash = passwordHash };
            StoreFile file = JsonSerializer.Deserialize<StoreFile>(File.ReadAllText(FilePath)) ?? new StoreFile { PasswordHash = passwordHash };
            if (file.PasswordHash != passwordHash)
                throw new IOException("The account store was opened with a password other than the one it was saved with.");
            file.Accounts ??= new List<StoredAccount>();
            return file;
        }

        /// <summary>
        /// The accounts are written as plain JSON next to a password hash, unlike the Xamarin.Auth
        /// keystore file.
        /// </summary>
        void Write(StoreFile file) => File.WriteAllText(FilePath, JsonSerializer.Serialize(file));

        public override IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (gate)
            {
                return Load().Accounts.Where(a => a.ServiceId == serviceId)
                    .Select(a => new Account(a.Username, a.Properties)).ToList();
            }
        }

        public override void Save(Account account, string serviceId)
        {
            lock (gate)
            {
                StoreFile file = Load();
                file.Accounts.RemoveAll(a => a.ServiceId == serviceId && a.Username == account.Username);
                file.Accounts.Add(new StoredAccount { ServiceId = serviceId, Username = account.Username, Properties = new Dictionary<string, string>(account.Properties) });
                Write(file);
            }
        }

        public override void Delete(Account account, string serviceId)
        {
            lock (gate)
            {
                StoreFile file = Load();
                file.Accounts.RemoveAll(a => a.ServiceId == serviceId && a.Username == account.Username);
                Write(file);
            }
        }
    }
}
