/*
 * Parses a JSON request once and then walks it by named segment. SetTokenPointer picks a root
 * property: an object read through a key/value enumerator, or an array of objects read through an
 * outer enumerator that hands each element to that key/value enumerator. Callers then loop
 * RequestArrayHasNext and RequestTokenHasNext, reading each pair with GetRequestNextTokenKey and
 * GetRequestNextTokenValue, or read fields directly with Get. EndRequest and Dispose drop the
 * parsed request and the array state.
 */
using lordaLix.RT.Library;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace lordaLix.RT.Library
{
    public class LocalDBServiceHelper : IDisposable
    {
        JObject RequestObject;
        JObject JRequestToken;
        /// <summary>
        /// JRequestToken is set only by single-mode SetTokenPointer, and the array fields only by
        /// multi-mode calls; each keeps its last value when a later call selects the other mode or
        /// a missing token.
        /// </summary>
        JArray JRequestTokenArray;

        IEnumerator<JToken> MultiSegmentEnumerator;
        /// <summary>
        /// Enumerator over the current object's properties; in multi mode it is null right after
        /// SetTokenPointer until RequestArrayHasNext supplies the first element.
        /// </summary>
        IEnumerator<KeyValuePair<string, JToken>> SegmentEnumerator;

        /// <summary>
        /// Malformed JSON, or JSON whose root is not an object, makes JObject.Parse throw; the
        /// exception is logged and rethrown, so no instance is created.
        /// </summary>
        public LocalDBServiceHelper(string RequestJson)
        {

            try
            {
                RequestObject = JObject.Parse(RequestJson);

                if (RequestObject == null)
                    throw new Exception("Invalid Request Json");

            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalDBServiceHelper.Constructor] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Looks Token up case-insensitively among the root properties. A missing token returns
        /// false; a present token must be an object when IsMulti is false or an array when it is
        /// true, otherwise it throws. For example, {"Rows":[{...}]} with SetTokenPointer("rows",
        /// true) returns true and readies the array enumerator.
        /// </summary>
        public bool SetTokenPointer(string Token, bool IsMulti)
        {
            bool TokenExists = false;

            // Cleared first so a missing, failed or multi-mode call leaves no earlier segment's
            // enumerator in place.
            SegmentEnumerator = null;

            try
            {
                if (RequestObject != null)
                    if (RequestObject.GetValue(Token, StringComparison.OrdinalIgnoreCase)!= null)
                    {
                        TokenExists = true;

                        if (RequestObject.GetValue(Token, StringComparison.OrdinalIgnoreCase) is JObject && IsMulti == false)
                        {
                            JRequestToken = (JObject)RequestObject.GetValue(Token, StringComparison.OrdinalIgnoreCase);
                            SegmentEnumerator = JRequestToken.GetEnumerator();
                        }

                        else if (RequestObject.GetValue(Token, StringComparison.OrdinalIgnoreCase) is JArray && IsMulti == true)
                        {
                            JRequestTokenArray = (JArray)RequestObject.GetValue(Token, StringComparison.OrdinalIgnoreCase);
                            MultiSegmentEnumerator = JRequestTokenArray.GetEnumerator();
                        }
                        else
                            throw (new Exception("Invalid Segment name"));
                        
                    }
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalDBServiceHelper.SetTokenPointer] Exception ", ex);
                throw ex;
            }

            return TokenExists;
        }

        /// <summary>
        /// Advances to the next array element and points SegmentEnumerator at its properties. It
        /// needs a prior multi-mode SetTokenPointer; otherwise the null enumerator throws, and an
        /// element that is not an object fails the cast, both logged and rethrown.
        /// </summary>
        public bool RequestArrayHasNext()
        {
            bool HasNext = false;

            try
            {
                HasNext = MultiSegmentEnumerator.MoveNext();

                if (HasNext)
                {
                    SegmentEnumerator = ((JObject)MultiSegmentEnumerator.Current).GetEnumerator();
                }
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalDBServiceHelper.RequestArrayHasNext] Exception ", ex);
                throw ex;
            }

            return HasNext;
        }

        /// <summary>
        /// Call before each key or value read; this method has no catch, so a null enumerator
        /// throws straight to the caller.
        /// </summary>
        public bool RequestTokenHasNext()
        {
            return SegmentEnumerator.MoveNext();
        }

        

        /// <summary>
        /// Valid only after RequestTokenHasNext has returned true.
        /// </summary>
        public string GetRequestNextTokenKey()
        {
            try
            {

                return SegmentEnumerator.Current.Key;


            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        

        /// <summary>
        /// Returns the CLR value of the current property, such as a string, a long or null for JSON
        /// null. A nested object or array fails the JValue cast, and that exception is rethrown.
        /// </summary>
        public object GetRequestNextTokenValue(string propName)
        {
            try
            {
                var Value = (Newtonsoft.Json.Linq.JValue)SegmentEnumerator.Current.Value;

                if (Value != null)
                    return Value.Value;
                else
                    return null;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// A missing key yields null, while having no single-mode segment selected throws
        /// internally and yields string.Empty, so callers see two different empty results.
        /// </summary>
        public object Get(string Key)
        {
            try
            {
                return JRequestToken.GetValue(Key, StringComparison.OrdinalIgnoreCase);
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalBDServiceHelper.Get] Exception ", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads element Index of the multi-mode array directly, independent of the enumerators. An
        /// out-of-range index, a non-object element or no array selected is logged and gives
        /// string.Empty; a missing key gives null.
        /// </summary>
        public object Get(string Key, int Index)
        {
            try
            {
                
                return ((JObject)JRequestTokenArray[Index]).GetValue(Key, StringComparison.OrdinalIgnoreCase);
                
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalBDServiceHelper.Get(string Key, int Index)] Eception ", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns 0 when no multi-mode segment has been selected.
        /// </summary>
        public int GetRequestTokenArrayCount()
        {
            try
            {
                return JRequestTokenArray.Count;
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalBDServiceHelper.GetRequestTokenArrayCount] Exception", ex);
                return 0;
            }
        }

        /// <summary>
        /// Counts directly on the root object without touching the pointer state; for
        /// {"Rows":[{},{}]}, "rows" gives 2, and a missing or non-array token gives 0.
        /// </summary>
        public int GetTokenArrayCount(string Token)
        {
            int Count = 0;

            try
            {
                if (RequestObject.GetValue(Token, StringComparison.OrdinalIgnoreCase) is JArray)
                {
                    Count = ((JArray)RequestObject.GetValue(Token, StringComparison.OrdinalIgnoreCase)).Count;
                }
                return Count;
            }
            catch(Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalDBServiceHelper.GetTokenArrayCount] Exception ", ex);
                return Count;
            }
        }

        /// <summary>
        /// Afterwards SetTokenPointer returns false and both Get overloads return string.Empty.
        /// </summary>
        public void EndRequest()
        {
            RequestObject = null;
            JRequestToken = null;
            JRequestTokenArray = null;
            MultiSegmentEnumerator = null;
        }

        /// <summary>
        /// Only text whose trimmed form is wrapped in braces or brackets is parsed; a bare 42 is
        /// rejected unparsed, while {abc} passes the bracket check but fails JToken.Parse. Parse
        /// errors go to the console, and a null input throws at Trim, outside the try.
        /// </summary>
        public static bool IsValidJson(string strInput)
        {
            strInput = strInput.Trim();
            if (strInput.StartsWith("{") && strInput.EndsWith("}") || //For object
                strInput.StartsWith("[") && strInput.EndsWith("]")) //For array
            {
                try
                {
                    var obj = JToken.Parse(strInput);
                    return true;
                }
                catch (JsonReaderException jex)
                {
                    //Exception in parsing json
                    Console.WriteLine(jex.Message);
                    return false;
                }
                catch (Exception ex) //some other exception
                {
                    Console.WriteLine(ex.ToString());
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Performs the same reset as EndRequest, so a using block releases the parsed request.
        /// </summary>
        public void Dispose()
        {
            RequestObject = null;
            JRequestToken = null;
            JRequestTokenArray = null;
            MultiSegmentEnumerator = null;
        }
    }
}
