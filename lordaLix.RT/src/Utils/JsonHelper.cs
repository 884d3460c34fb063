/*
 * Serialization and deserialization go through DataContractJsonSerializer, so data-contract
 * attributes decide member names, while the validity check uses Newtonsoft's JToken.Parse.
 * Deserialize and IsValidJson log parse failures through AppManager.Timber instead of throwing
 * them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace lordaLix.RT.Utils
{
    public static class JsonHelper
    {
        public static string Serialize(object obj)
        {
            // Null becomes the JSON literal null without reaching the serializer, which needs a
            // type from GetType().
            if (obj == null)
                return "null";

            var serializer = new DataContractJsonSerializer(obj.GetType());

            MemoryStream memoriaStream = new MemoryStream();
            serializer.WriteObject(memoriaStream, obj);
            // The stream is rewound before reading; the serializer writes UTF-8, which
            // StreamReader reads by default.
            memoriaStream.Position = 0;

            var result = string.Empty;
            using (StreamReader reader = new StreamReader(memoriaStream))
            {
                result = reader.ReadToEnd();
            }
            memoriaStream.Dispose();
            return result;
        }


        /// <summary>
        /// On any failure, including null json, the error is logged and retVal stays null before
        /// the cast to T. That gives null for reference types, but for a non-nullable value type T
        /// the cast throws NullReferenceException.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));

            object retVal = null;

            try
            {
                using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    retVal = serializer.ReadObject(memoryStream);
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.WARN, ex);
                AppManager.Timber.Log(LogSeverity.DEBUG, "Failed to deserialize " + typeof(T)?.ToString() + " with JSON value :: " + json);
            }

            return (T)retVal;
        }

        public static Boolean IsValidJson(String strInput)
        {
            strInput = strInput.Trim();
            Boolean check = false;

            // Only text wrapped in braces or brackets is considered, so bare scalars such as 42
            // return false even though they parse as JSON. A null input throws from Trim before
            // any check.
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                try
                {
                    JToken.Parse(strInput);
                    check = true;
                }
                catch (JsonReaderException jex)
                {
                    AppManager.Timber.Log(LogSeverity.WARN, jex.Message);
                    check = false;
                }
                catch (Exception ex) //some other exception
                {
                    AppManager.Timber.Log(LogSeverity.WARN, ex.ToString());
                    check = false;
                }
            }
            else
            {
                return false;
            }

            return check;
        }
    }
}
