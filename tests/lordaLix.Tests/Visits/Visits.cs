using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using lordaLix.Host;
using lordaLix.RT.Library;
using lordaLix.Tests.SignIn;
using lordaLix.UI;
using Microsoft.Data.Sqlite;

namespace lordaLix.Tests.Visits
{
    /// <summary>A signed-in phone and what the VISITS component database holds; page messages played through the
    /// plugin bridge (NativeExecution) as the web page joins it.</summary>
    static class Visits
    {
        public static Phone SignIn(ReplacementServer server, out string data)
        {
            data = SignInPhone.NewDataDir();
            var phone = SignInPhone.Start(data, out _);
            SignInPhone.AddServerAndTap(phone, server.BaseUrl);
            bridge = new NativeExecution((sender, result) => { lock (answers) answers.Add(result); });
            return phone;
        }

        public static string Db(string data) => Directory.GetFiles(data, "visits.db", SearchOption.AllDirectories).Single();

        public static object Scalar(string db, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + db + ";Pooling=False"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }

        public static long Count(string db, string sql) => Convert.ToInt64(Scalar(db, sql));

        /// <summary>Pumps the phone until the condition holds (at most the given seconds); returns whether it did.</summary>
        public static bool Until(Phone phone, Func<bool> condition, int seconds = 30)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; phone.Execute("screen"))
            {
                if (condition())
                    return true;
            }
            return condition();
        }

        static NativeExecution bridge;
        static readonly List<string> answers = new List<string>();

        /// <summary>Plays one page message (plugin, action, meta, data) through the page's bridge (one a signed-in
        /// page); returns the answer it hands to its callback.</summary>
        public static string Page(Phone phone, string plugin, string action, string meta, string data)
        {
            lock (answers)
                answers.Clear();
            bridge.ProcessPluginRequest(PluginRequest.Parse("{\"hdr\":{\"CallbackId\":\"cb\",\"Plugin\":\"" + plugin + "\",\"Action\":\"" + action + "\"},\"meta\":" + meta + ",\"data\":" + data + "}"));
            Until(phone, () => { lock (answers) return answers.Count > 0; });
            lock (answers)
                return answers.FirstOrDefault();
        }
    }
}
