// The replacement of the app's back end (a stand-in): what the server knows and holds.
// Read at start from the data files (users, roles, OUs, menus, services, notifications, seed files);
// sign-in sessions, notification state, received uploads and stored files are held in memory.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace lordaLix.Server
{
    /// <summary>One sign-in: the token issued for a user, its end, and the sign-in cookie it belongs to.</summary>
    public class Session
    {
        public string User;
        public string Token;
        public string CookieId;
        public DateTime ExpiresUtc;
        public bool Ended;
    }

    /// <summary>One stored file of the file service.</summary>
    public class StoredFile
    {
        public string FileId;
        public string Name;
        public string RelPath;
        public byte[] Data;
    }

    public class Store
    {
        readonly object _lock = new object();
        readonly SigningCredentials _signing = new SigningCredentials(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256);
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, StoredFile> _files = new Dictionary<string, StoredFile>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> _uploads = new List<string>();

        public string DataDir;
        public string DefaultUser;
        public int TokenLifetimeSeconds;
        public JObject Discovery;
        public string NotifCategories;
        public string SenchaPage;
        public JArray Ous;
        public JArray Roles;
        public JArray Users;
        public JArray Menus;
        public JArray Services;
        /// <summary>Notification messages, each with its user, msgno, read flag and sent time.</summary>
        public List<JObject> Messages = new List<JObject>();
        /// <summary>Registered devices: "platform/token/appid" → user.</summary>
        public Dictionary<string, string> Devices = new Dictionary<string, string>();

        public Store(string dataDir, string user, int tokenLifetimeSeconds)
        {
            DataDir = dataDir;
            TokenLifetimeSeconds = tokenLifetimeSeconds;
            Discovery = Read("discovery.json");
            NotifCategories = File.ReadAllText(Path.Combine(dataDir, "unify_notifcn.json"));
            SenchaPage = File.ReadAllText(Path.Combine(dataDir, "sencha.html"));
            JObject users = Read("users.json");
            Ous = (JArray)users["ous"];
            Roles = (JArray)users["roles"];
            Users = (JArray)users["users"];
            DefaultUser = string.IsNullOrEmpty(user) ? (string)users["default_user"] : user;
            if (FindUser(DefaultUser) == null)
            {
                throw new Exception("Unknown user " + DefaultUser + " (not in users.json)");
            }
            Menus = (JArray)Read("menus.json")["menus"];
            Services = (JArray)Read("services.json")["services"];
            DateTime now = DateTime.UtcNow;
            foreach (JObject m in (JArray)Read("notifications.json")["messages"])
            {
                JObject msg = (JObject)m.DeepClone();
                msg["sentOn"] = now.AddHours(-(double)(msg["ageHours"] ?? 0)).ToString("o");
                msg.Remove("ageHours");
                msg["read"] = false;
                Messages.Add(msg);
            }
            // Seed files: data/files/<relpath>/<fileId>; a folder named <name>.zip is served as that zip of its contents
            // (with each NAME.db.sql script in it run into the SQLite database NAME.db).
            string seed = Path.Combine(dataDir, "files");
            if (Directory.Exists(seed))
            {
                foreach (string z in Directory.GetDirectories(seed, "*.zip", SearchOption.AllDirectories))
                {
                    string rel = Path.GetRelativePath(seed, Path.GetDirectoryName(z)).Replace('\\', '/');
                    PutFile(rel == "." ? "" : rel, Path.GetFileName(z), Path.GetFileName(z), Zip(z));
                }
                foreach (string f in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
                {
                    if (Path.GetDirectoryName(f).Split(Path.DirectorySeparatorChar).Any(d => d.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    string rel = Path.GetRelativePath(seed, Path.GetDirectoryName(f)).Replace('\\', '/');
                    PutFile(rel == "." ? "" : rel, Path.GetFileName(f), Path.GetFileName(f), File.ReadAllBytes(f));
                }
            }
        }

        /// <summary>The zip of a seed folder's files; a "NAME.db.sql" script goes in as the SQLite database NAME.db it builds.</summary>
        static byte[] Zip(string folder)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        string entry = Path.GetRelativePath(folder, f).Replace('\\', '/');
                        if (!entry.EndsWith(".db.sql", StringComparison.OrdinalIgnoreCase))
                        {
                            System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, f, entry);
                            continue;
                        }
                        string db = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
                        try
                        {
                            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + db + ";Pooling=False"))
                            {
                                connection.Open();
                                using (var command = connection.CreateCommand())
                                {
                                    command.CommandText = File.ReadAllText(f);
                                    command.ExecuteNonQuery();
                                }
                            }
                            System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(zip, db, entry.Substring(0, entry.Length - ".sql".Length));
                        }
                        finally
                        {
                            File.Delete(db);
                        }
                    }
                }
                return ms.ToArray();
            }
        }

        JObject Read(string name)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(DataDir, name)));
        }

        public JObject FindUser(string name)
        {
            return Users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["name"], name, StringComparison.OrdinalIgnoreCase));
        }

        #region Sign-in sessions

        /// <summary>Issues a signed JWT (claims name, amr, r_tid) for the user and remembers it.</summary>
        public Session Issue(string user, string cookieId, string issuer, string clientId, string scope)
        {
            JObject u = FindUser(user);
            DateTime now = DateTime.UtcNow;
            DateTime expires = now.AddSeconds(TokenLifetimeSeconds);
            var claims = new List<Claim>
            {
                new Claim("sub", (string)u["name"]),
                new Claim("name", (string)u["name"]),
                new Claim("amr", (string)u["amr"] ?? "pwd"),
                new Claim("r_tid", (string)u["tenant"] ?? ""),
                new Claim("client_id", clientId ?? ""),
                new Claim("scope", scope ?? ""),
                new Claim("jti", Guid.NewGuid().ToString("N")),
            };
            var jwt = new JwtSecurityToken(issuer, "lordaLix", claims, now, expires, _signing);
            var session = new Session
            {
                User = (string)u["name"],
                Token = new JwtSecurityTokenHandler().WriteToken(jwt),
                CookieId = cookieId,
                ExpiresUtc = expires,
            };
            lock (_lock)
            {
                _sessions[session.Token] = session;
            }
            return session;
        }

        /// <summary>The session of an Authorization header value "Bearer &lt;token&gt;", or null when
        /// the token is unknown, ended or past its end.</summary>
        public Session Check(string authorization)
        {
            if (string.IsNullOrEmpty(authorization))
            {
                return null;
            }
            string[] parts = authorization.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !parts[0].Equals("Bearer", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            lock (_lock)
            {
                Session s;
                if (_sessions.TryGetValue(parts[1], out s) && !s.Ended && s.ExpiresUtc > DateTime.UtcNow)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>The user still signed in under a sign-in cookie (a session of it not ended), or null.</summary>
        public string CookieUser(string cookieId)
        {
            if (string.IsNullOrEmpty(cookieId))
            {
                return null;
            }
            lock (_lock)
            {
                return _sessions.Values.Where(s => s.CookieId == cookieId && !s.Ended).Select(s => s.User).FirstOrDefault();
            }
        }

        /// <summary>Users who signed out: their next sign-in without a live cookie asks for the user name.</summary>
        readonly HashSet<string> _signedOut = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public bool SignedOut(string user)
        {
            lock (_lock)
            {
                return _signedOut.Contains(user);
            }
        }

        public void SignedIn(string user)
        {
            lock (_lock)
            {
                _signedOut.Remove(user);
            }
        }

        /// <summary>Ends the session: its token and its sign-in cookie are no longer accepted.</summary>
        public void End(Session session)
        {
            lock (_lock)
            {
                _signedOut.Add(session.User);
                foreach (Session s in _sessions.Values.Where(x => x == session || (session.CookieId != null && x.CookieId == session.CookieId)))
                {
                    s.Ended = true;
                }
            }
        }

        #endregion

        #region Received uploads and files

        public void RecordUpload(string body)
        {
            lock (_lock)
            {
                _uploads.Add(body);
            }
        }

        public bool WasUploaded(string text)
        {
            lock (_lock)
            {
                return !string.IsNullOrEmpty(text) && _uploads.Any(u => u.Contains(text, StringComparison.OrdinalIgnoreCase));
            }
        }

        static string Key(string relPath, string fileId)
        {
            return (relPath ?? "").Trim('/', '\\').Replace('\\', '/') + "/" + fileId;
        }

        public StoredFile PutFile(string relPath, string fileId, string name, byte[] data)
        {
            var f = new StoredFile { FileId = fileId, Name = name, RelPath = relPath ?? "", Data = data };
            lock (_lock)
            {
                _files[Key(relPath, fileId)] = f;
            }
            return f;
        }

        public StoredFile GetFile(string relPath, string fileId)
        {
            lock (_lock)
            {
                StoredFile f;
                if (_files.TryGetValue(Key(relPath, fileId), out f))
                {
                    return f;
                }
                // Without a folder the file id alone names the file (ids are unique for uploads).
                return string.IsNullOrEmpty(relPath) ? _files.Values.FirstOrDefault(x => x.FileId.Equals(fileId, StringComparison.OrdinalIgnoreCase)) : null;
            }
        }

        public bool DeleteFile(string relPath, string fileId)
        {
            StoredFile f = GetFile(relPath, fileId);
            if (f == null)
            {
                return false;
            }
            lock (_lock)
            {
                return _files.Remove(Key(f.RelPath, f.FileId));
            }
        }

        #endregion
    }
}
