/*
 * Runs the data-sync flows of the app: it dispatches a sync request by task name, looks up the
 * matching steps in the local SQLite database, sends each step's request to a remote service, and
 * applies the files or database updates the response names. FetchStandardMeta is the entry point;
 * it rewrites options.meta.Task before each local lookup and then calls
 * ExecuteStandardDownloadTask or ExecuteStandardUploadTask once for each action the lookup
 * returns. FetchResponseFromDb is a separate path that runs one mapped query and streams its rows
 * into a JSON writer. It uses AddPropertiesAsParams and AddDictionaryAsParams to bind parameters,
 * and both log a copy of the query text with values filled in by CustomReplace. Shared state is
 * touched along the way: the static LocalDBServiceExecutor.ExecutingQuery and the user context's
 * Servicename, which is set just before each service call.
 */
using Geofence.Plugin.Abstractions;
using lordaLix.RT.Library.AutoSync;
using lordaLix.RT.Library.Models;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace lordaLix.RT.Library
{
    /// <summary>
    /// Holds only static members, so no instance state lives between calls; all shared state sits
    /// in LocalDBServiceExecutor and the AppManager user context.
    /// </summary>
    public class SyncHelper
    {
        /// <summary>
        /// Writes the query result as one property named by currentQuery.Control, so the caller's
        /// writer must already be inside an open JSON object. An "Instance" of "single" gives an
        /// object and "multi" gives an array of objects. Any other or empty Instance, or an empty
        /// Control, still runs the query but writes nothing. The ExecutingQuery argument is
        /// overwritten inside the method, so any value the caller passes in is not used.
        /// </summary>
        public static async Task FetchResponseFromDb(SqliteConnection Connection, VMBase Object_VM, QueryMetadata currentQuery, JsonTextWriter JsonWriter,string ExecutingQuery, Dictionary<string, object> AdditionalInputs = null)
        {
            try
            {
                //Mapping Params (BTMap)
                Dictionary<string, string> InBTMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                Dictionary<string, string> OutBTMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                // Fills both maps from the control's mapping rows. InBTMap maps view-model
                // property names to SQL parameter names, and OutBTMap maps result column names to
                // JSON property names. Both maps ignore case, so a column "CUST_ID" matches an
                // entry for "cust_id".
                await LocalDBServiceExecutor.GetControlBTMaps(Connection, currentQuery.TaskName, currentQuery.QueryNo, InBTMap, OutBTMap);
                using (SqliteCommand c = Connection.CreateCommand())
                {
                    c.CommandText = currentQuery.QueryString;
                    // The query text goes through the static ExecutingQuery, so BindContext sees
                    // this query. Another caller that sets the same static between these lines
                    // would change which text is read back.
                    LocalDBServiceExecutor.ExecutingQuery = currentQuery.QueryString;
                    LocalDBServiceExecutor.BindContext(c, null);
                    // Reads back whatever BindContext left in the static, so the logged text below
                    // starts from the context-bound form of the query.
                    ExecutingQuery = LocalDBServiceExecutor.ExecutingQuery;
                    // View-model properties are bound first and the additional inputs second, both
                    // as named parameters on the same command.
                    AddPropertiesAsParams(Object_VM, c, InBTMap, ExecutingQuery);

                    // AdditionalInputs is optional. When it is null, only the mapped view-model
                    // properties are bound.
                    if (AdditionalInputs != null)
                    {
                        AddDictionaryAsParams(AdditionalInputs, c, InBTMap, ExecutingQuery);
                    }

                    // The reader and the command are both disposed when their using blocks close,
                    // even when a missing mapping throws part-way through the JSON.
                    using (DbDataReader dataReader = await c.ExecuteReaderAsync())
                    {
                        if (!string.IsNullOrEmpty(currentQuery.Instance))
                        {
                            if (currentQuery.Instance.Equals("single", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!string.IsNullOrEmpty(currentQuery.Control))
                                {
                                    // In "single" mode the property and its object are written
                                    // even when the query returns no rows, so the caller always
                                    // gets at least an empty object, e.g. "Header": {}.
                                    JsonWriter.WritePropertyName(currentQuery.Control);
                                    JsonWriter.WriteStartObject();

                                    // Every row that is read writes its columns into this one
                                    // object. A one-row result gives one flat object of mapped
                                    // column values.
                                    if (dataReader.HasRows)
                                    {
                                        int fieldCount = dataReader.FieldCount;

                                        do
                                        {
                                            while (await dataReader.ReadAsync())
                                            {
                                                for (int k = 0; k < fieldCount; k++)
                                                {
                                                    // Each column in the result must have an output
                                                    // mapping. An unmapped column throws and stops the
                                                    // writer part-way, so adding a column to a query
                                                    // needs a matching OutBTMap row.
                                                    if (OutBTMap.ContainsKey(dataReader.GetName(k)))
                                                    {
                                                        AppManager.Timber.Log(LogSeverity.DEBUG, OutBTMap[dataReader.GetName(k)] + " = " + dataReader[dataReader.GetName(k)]?.ToString());

                                                        JsonWriter.WritePropertyName(OutBTMap[dataReader.GetName(k)]);
                                                        // Database NULL is written as an empty string, not
                                                        // as JSON null. Other values go to WriteValue as
                                                        // their reader type, so numbers stay numbers.
                                                        JsonWriter.WriteValue(dataReader[dataReader.GetName(k)] == System.DBNull.Value ? "" : dataReader[dataReader.GetName(k)]);
                                                    }
                                                    else
                                                    {
                                                        // The message names the unmapped column, e.g. "No
                                                        // Out BTMap found for param: qty".
                                                        throw new Exception("No Out BTMap found for param: " + dataReader.GetName(k));
                                                    }
                                                }
                                            }
                                        } while (dataReader.HasRows);
                                    }

                                    JsonWriter.WriteEndObject();
                                }
                            }
                            else if (currentQuery.Instance.Equals("multi", StringComparison.OrdinalIgnoreCase))
                            {
                                if (!string.IsNullOrEmpty(currentQuery.Control))
                                {
                                    // Unlike "single", "multi" writes nothing at all when there
                                    // are no rows, so the caller's JSON has no key for this
                                    // control instead of an empty array.
                                    if (dataReader.HasRows)
                                    {
                                        JsonWriter.WritePropertyName(currentQuery.Control);
                                        JsonWriter.WriteStartArray();

                                        int fieldCount = dataReader.FieldCount;

                                        do
                                        {
                                            while (await dataReader.ReadAsync())
                                            {
                                                // Each row becomes its own object in the array. Two
                                                // rows with columns a and b give
                                                // [{"A":..,"B":..},{"A":..,"B":..}] under their
                                                // mapped names.
                                                JsonWriter.WriteStartObject();

                                                for (int k = 0; k < fieldCount; k++)
                                                {
                                                    if (OutBTMap.ContainsKey(dataReader.GetName(k)))
                                                    {
                                                        AppManager.Timber.Log(LogSeverity.DEBUG, OutBTMap[dataReader.GetName(k)] + " = " + dataReader[dataReader.GetName(k)]?.ToString());

                                                        JsonWriter.WritePropertyName(OutBTMap[dataReader.GetName(k)]);
                                                        JsonWriter.WriteValue(dataReader[dataReader.GetName(k)] == System.DBNull.Value ? "" : dataReader[dataReader.GetName(k)]);
                                                    }
                                                    else
                                                    {
                                                        throw new Exception("No Out BTMap found for param: " + dataReader.GetName(k));
                                                    }
                                                }

                                                JsonWriter.WriteEndObject();
                                            }
                                        } while (dataReader.HasRows);

                                        // Closes the array opened above. The object that encloses
                                        // it is still open and belongs to the caller.
                                        JsonWriter.WriteEndArray();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ve)
            {
                throw ve;
            }
        }

        private static void AddPropertiesAsParams(VMBase Object_VM, SqliteCommand c, Dictionary<string, string> InBTMap, string ExecutingQuery)
        {
            try
            {
                // A null view model or command skips all binding, but the debug log line still
                // runs.
                if (Object_VM != null && c != null)
                {
                    Type obj_VM = Object_VM.GetType();
                    var propertyInfos = obj_VM.GetProperties();
                    foreach (var item in obj_VM.GetProperties()) // Iterates in the list of properties of type PropertyInfo
                    {
                        // Properties with no mapping entry are skipped, so the map alone decides
                        // which view-model values reach the query.
                        if (InBTMap.ContainsKey(item.Name))
                        {
                            Type VMType = item.PropertyType;
                            // Properties of type ObservableCollection<T> are never bound, because
                            // a collection cannot be one SQL parameter value.
                            if (!(VMType.IsGenericType && VMType.GetGenericTypeDefinition() == typeof(ObservableCollection<>)))
                            {
                                string paramName = "@" + InBTMap[item.Name];

                                // Reads the value by property name through LocalDBHelper rather
                                // than through the PropertyInfo already in hand.
                                var Value = LocalDBHelper.GetValue(Object_VM, item.Name);


                                c.Parameters.AddWithValue(paramName, Value);
                                try
                                {
                                    // Both branches quote the value the same way, so a number 5
                                    // appears as '5' in the logged text. A null value is logged as
                                    // 'NULL'. A failed substitution only logs a warning and never
                                    // stops the binding.
                                    if (Value != null)
                                    {
                                        if (Value.GetType() == typeof(string))
                                            ExecutingQuery = CustomReplace(ExecutingQuery, paramName, "'" + Value?.ToString() + "'", matchCase: false, replaceOnce: false);
                                        else
                                            ExecutingQuery = CustomReplace(ExecutingQuery, paramName, "'" + Value?.ToString() + "'", matchCase: false, replaceOnce: false);
                                    }
                                    else
                                        ExecutingQuery = CustomReplace(ExecutingQuery, paramName, "'NULL'", matchCase: false, replaceOnce: false);
                                }
                                catch (Exception ex) { AppManager.Timber.Log(LogSeverity.WARN, "[SyncHelper][AddPropertiesAsParams] : " + ex.Message); }

                            }
                        }

                    }
                }

                // Logs the query with values filled in, as built up across all the substitutions
                // above.
                AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper:AddPropertiesAsParams::" + ExecutingQuery);
            }
            catch (Exception ve)
            {
                throw ve;
            }
        }

        /// <summary>
        /// Chooses a flow from the incoming task name, with each system constant accepted in its
        /// SYS_ or MSYS_ form. Before each local lookup it rewrites options.meta.Task. When the
        /// current name starts with "STD_" (any case), the standard constant is used. Otherwise the
        /// name becomes trigger_task plus a suffix: "_dl" for download, "_ul" for upload, "_pg" for
        /// purge. For trigger_task "orders" this gives "orders_dl". The caller's options object
        /// keeps the last rewritten name.
        /// </summary>
        public static async Task FetchStandardMeta(PluginRequest options, string trigger_task)
        {
            // The same dictionary is passed to every lookup and action, so an entry set here, such
            // as trigger_task, reaches all of them.
            Dictionary<string, object> AdditionalInputs = new Dictionary<string, object>();
            try
            {
                StandardTask_VM standardTaskSVM = null;
                string detailsJson = string.Empty;
                AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper.FetchStandardMeta] Task " + options.meta.Task + " Starts");
                // Unlike the other branches, app-init keeps the incoming task name for the local
                // lookup.
                if (options.meta.Task.Equals(AppConstants.SYS_APP_INIT, StringComparison.OrdinalIgnoreCase) || options.meta.Task.Equals(AppConstants.MSYS_APP_INIT, StringComparison.OrdinalIgnoreCase))
                {
                    // Only the app-init and download branches set trigger_task. The upload and
                    // sync-all branches pass this dictionary empty.
                    AdditionalInputs["trigger_task"] = trigger_task;
                    try
                    {
                        //Get the std meta from local retail db
                        detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, AdditionalInputs, true);
                    }
                    catch (Exception ex)
                    {
                        // A failed local lookup is logged and not rethrown, leaving detailsJson
                        // empty so the fallback below runs.
                        AppManager.Timber.Log(LogSeverity.DEBUG, $"[SyncHelper.FetchStandardMeta] No DB found. StandardTask output" +
                            $" exception: " + ex.Message);
                    }
                    // When the local database gives the list of actions, each one runs in order.
                    // Without it, the request's own component, service and task run as a single
                    // download.
                    if (!string.IsNullOrEmpty(detailsJson))
                    {
                        //deserialize local std meta and execute all the actions
                        standardTaskSVM = StandardTask_Manager.DeserializeInput(detailsJson);
                        foreach (StandardInstance_VM obj in standardTaskSVM.ActionCollection)
                        {
                            AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Action output cmp=" + obj.Component + ",service=" + obj.ServiceName + ",task=" + obj.TaskName);

                            // Actions run one after another, each awaited before the next starts,
                            // so a failing action throws and the later ones are skipped.
                            await SyncHelper.ExecuteStandardDownloadTask(obj.Component, obj.ServiceName, obj.TaskName, options.data, AdditionalInputs);
                        }
                    }
                    else
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Action output cmp=" + options.meta.Component + ",service=" + options.meta.Service + ",task=" + options.meta.Task + "Request json" + options.data);

                        //Download the static DB from virtual packages and update the same
                        await SyncHelper.ExecuteStandardDownloadTask(options.meta.Component, options.meta.Service, options.meta.Task, options.data, AdditionalInputs);
                    }
                }
                else if (options.meta.Task.Equals(AppConstants.SYS_SYNC_DOWNLOAD, StringComparison.OrdinalIgnoreCase) || options.meta.Task.Equals(AppConstants.MSYS_SYNC_DOWNLOAD, StringComparison.OrdinalIgnoreCase))
                {
                    AdditionalInputs["trigger_task"] = trigger_task;
                    // The rewrite must come before the lookup, because ExecuteOnDBAsync picks its
                    // steps by options.meta.Task.
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_DOWNLOAD : trigger_task + "_dl");

                    // Here a failed lookup is not caught and propagates, unlike the app-init
                    // branch.
                    detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, AdditionalInputs, true);

                    standardTaskSVM = StandardTask_Manager.DeserializeInput(detailsJson);
                    foreach (StandardInstance_VM obj in standardTaskSVM.ActionCollection)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Action output cmp=" + obj.Component + ",service=" + obj.ServiceName + ",task=" + obj.TaskName);
                        await SyncHelper.ExecuteStandardDownloadTask(obj.Component, obj.ServiceName, obj.TaskName, options.data, AdditionalInputs);
                    }
                }
                else if (options.meta.Task.Equals(AppConstants.SYS_SYNC_PUR_DOWNLOAD, StringComparison.OrdinalIgnoreCase) || options.meta.Task.Equals(AppConstants.MSYS_SYNC_PUR_DOWNLOAD, StringComparison.OrdinalIgnoreCase))
                {
                    // Purge runs before download, so stale local rows are cleared before new data
                    // arrives. Purge lookups get null instead of AdditionalInputs, and their
                    // output is not read.
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_PURGE : trigger_task + "_pg");
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper.FetchStandardMeta] Modifying Task To " + options.meta.Task);
                    await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, null, true);

                    // This test looks at the name just set to the purge form, not at the original
                    // task. For example "orders_pg" does not start with "STD_", so it becomes
                    // "orders_dl".
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_DOWNLOAD : trigger_task + "_dl");
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper.FetchStandardMeta] Modifying Task To " + options.meta.Task);
                    detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, AdditionalInputs, true);
                    standardTaskSVM = StandardTask_Manager.DeserializeInput(detailsJson);
                    foreach (StandardInstance_VM obj in standardTaskSVM.ActionCollection)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper.FetchStandardMeta] Action output cmp=" + obj.Component + ",service=" + obj.ServiceName + ",task=" + obj.TaskName);
                        await SyncHelper.ExecuteStandardDownloadTask(obj.Component, obj.ServiceName, obj.TaskName, options.data, AdditionalInputs);
                    }
                }
                else if (options.meta.Task.Equals(AppConstants.SYS_SYNC_UPLOAD, StringComparison.OrdinalIgnoreCase) || options.meta.Task.Equals(AppConstants.MSYS_SYNC_UPLOAD, StringComparison.OrdinalIgnoreCase))
                {
                    // The sync is confirmed for the component before its upload data is read from
                    // the local database.
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_UPLOAD : trigger_task + "_ul");
                    //Confirm Upload
                    await AutoSyncHelper.ConfirmSync(options.meta.Component);
                    //Get data to be synced and serialize
                    detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, AdditionalInputs, true);
                    standardTaskSVM = StandardTask_Manager.DeserializeInput(detailsJson);
                    foreach (StandardInstance_VM obj in standardTaskSVM.ActionCollection)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Action output cmp=" + obj.Component + ",service=" + obj.ServiceName + ",task=" + obj.TaskName);
                        await SyncHelper.ExecuteStandardUploadTask(obj.Component, obj.ServiceName, obj.TaskName, options.data, AdditionalInputs);
                    }
                }
                else if (options.meta.Task.Equals(AppConstants.SYS_SYNC_UPLOAD_PURGE, StringComparison.OrdinalIgnoreCase) || options.meta.Task.Equals(AppConstants.MSYS_SYNC_UPLOAD_PURGE, StringComparison.OrdinalIgnoreCase))
                {
                    //Confirm Upload
                    await AutoSyncHelper.ConfirmSync(options.meta.Component);
                    // This branch confirms the sync before rewriting the task. The component is
                    // not changed by the rewrite, so the confirmation targets the same component
                    // either way.
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_UPLOAD : trigger_task + "_ul");
                    //Get data to be synced and serialize
                    detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, AdditionalInputs, true);
                    standardTaskSVM = StandardTask_Manager.DeserializeInput(detailsJson);
                    foreach (StandardInstance_VM obj in standardTaskSVM.ActionCollection)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper.FetchStandardMeta] Action output cmp=" + obj.Component + ",service=" + obj.ServiceName + ",task=" + obj.TaskName);
                        await SyncHelper.ExecuteStandardUploadTask(obj.Component, obj.ServiceName, obj.TaskName, options.data, AdditionalInputs);
                    }
                    // Purge runs after every upload action has finished, so local rows are cleared
                    // only once their upload calls have returned without throwing.
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_PURGE : trigger_task + "_pg");
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper.FetchStandardMeta] Modifying Task To " + options.meta.Task);
                    await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, null, true);
                }
                else if (options.meta.Task.Equals(AppConstants.SYS_SYNC_PURGE, StringComparison.OrdinalIgnoreCase) || options.meta.Task.Equals(AppConstants.MSYS_SYNC_PURGE, StringComparison.OrdinalIgnoreCase))
                {
                    // A plain purge only runs the local purge step; no remote service is called.
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_PURGE : trigger_task + "_pg");
                    await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, null, true);
                }
                else if (options.meta.Task.Equals(AppConstants.SYS_SYNC_ALL, StringComparison.OrdinalIgnoreCase) || options.meta.Task.Equals(AppConstants.MSYS_SYNC_ALL, StringComparison.OrdinalIgnoreCase))
                {
                    //Upload functionality
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper.FetchStandardMeta] calling AutoSyncHelper.ConfirmSync ");
                    //Confirm Upload
                    await AutoSyncHelper.ConfirmSync(options.meta.Component);

                    // Sync-all runs upload, then purge, then download. Each rewrite tests the name
                    // set by the step before it.
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_UPLOAD : trigger_task + "_ul");
                    AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Modifying Task To " + options.meta.Task);

                    //Get data to be synced and serialize
                    detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, AdditionalInputs, true);
                    standardTaskSVM = StandardTask_Manager.DeserializeInput(detailsJson);
                    foreach (StandardInstance_VM obj in standardTaskSVM.ActionCollection)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Action output cmp=" + obj.Component + ",service=" + obj.ServiceName + ",task=" + obj.TaskName);
                        await SyncHelper.ExecuteStandardUploadTask(obj.Component, obj.ServiceName, obj.TaskName, options.data, AdditionalInputs);
                    }

                    //Purge functionality
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_PURGE : trigger_task + "_pg");
                    // Task_Type is cleared before the purge lookup, and it stays cleared for the
                    // download lookup that follows.
                    options.meta.Task_Type = string.Empty;
                    AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Modifying Task To " + options.meta.Task);
                    await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, null, true);

                    //Download functionality
                    options.meta.Task = (options.meta.Task.ToUpper().StartsWith("STD_") ? AppConstants.SYS_SYNC_DOWNLOAD : trigger_task + "_dl");
                    // Download uses the name just set to the purge form, so a non-STD flow goes
                    // from "x_pg" to "x_dl".
                    AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Modifying Task To " + options.meta.Task);
                    detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(options.data, options.meta, AdditionalInputs, true);
                    standardTaskSVM = StandardTask_Manager.DeserializeInput(detailsJson);
                    foreach (StandardInstance_VM obj in standardTaskSVM.ActionCollection)
                    {
                        AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Action output cmp=" + obj.Component + ",service=" + obj.ServiceName + ",task=" + obj.TaskName);
                        await SyncHelper.ExecuteStandardDownloadTask(obj.Component, obj.ServiceName, obj.TaskName, options.data, AdditionalInputs);
                    }
                }

                // Runs after any branch and logs the final rewritten task name. A task that
                // matches no branch does nothing apart from these two log lines.
                AppManager.Timber.Log(LogSeverity.DEBUG, "SyncHelper.FetchStandardMeta Task " + options.meta.Task + " Ends");
            }
            catch (Exception ve)
            {
                // Every failure from any branch is logged once here as a warning and then rethrown
                // to the caller.
                AppManager.Timber.Log(LogSeverity.WARN, "SyncHelper.FetchStandardMeta Task Exception " + ve.Message);
                throw ve;
            }
        }

        /// <summary>
        /// Builds a download request from the local step's output, sends it to Service, and applies
        /// each file the response lists. The request has the form
        /// {"context":{ou,role,languageid},"ai_hdr_seg":...}.
        /// </summary>
        public static async Task ExecuteStandardDownloadTask(string Component, string Service, string Task, string inputs, Dictionary<string, object> AdditionalInputs)
        {
            string detailsJson = string.Empty;
            bool bNoRequestJson = false;
            try
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper.ExecuteStandardDownloadTask] Task " + Task + " [service=" + Service + ",Task=" + Task + "] Starts");
                try
                {
                    // Null or empty inputs become an empty JSON object, so the local executor
                    // always gets parseable JSON.
                    if (string.IsNullOrEmpty(inputs))
                        inputs = "{}";
                    // The task is looked up as a standard task under the given component and
                    // service, not as the caller's own task type.
                    detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(inputs, new Metadata() { Task = Task, Component = Component, Task_Type = AppConstants.STANDARD_TASK, Service = Service }, AdditionalInputs, true);
                }
                catch (Exception ex)
                {
                    // When the local lookup fails, an empty Download_VM is serialized and used as
                    // the whole request header, so the service is still called, with default
                    // header values.
                    bNoRequestJson = true;
                    detailsJson = StandardTask_Manager.Serialize_Dload_VM(new Models.Download_VM());
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper][ExecuteStandardDownloadTask] requestJson" + detailsJson);
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[SyncHelper][ExecuteStandardDownloadTask]" + ex.Message);
                }

                // The local lookup above has already run even when the component or service is
                // blank. Only the remote call and the file updates are skipped.
                if (!string.IsNullOrEmpty(Component) && !string.IsNullOrEmpty(Service))
                {
                    JObject newRequestJobject = new JObject();
                    // This throws if detailsJson is not a JSON object, and the throw propagates to
                    // the caller.
                    JObject detailsJObject = JObject.Parse(detailsJson);

                    JObject newContextJobject = new JObject();
                    // The context fields come from the current user context on every call, so a
                    // change to the user's role or unit between actions shows in later requests.
                    newContextJobject["ou"] = AppManager.GetAppManager().GetUserContext().Ouinstance;
                    newContextJobject["role"] = AppManager.GetAppManager().GetUserContext().Role;
                    newContextJobject["languageid"] = AppManager.GetAppManager().GetUserContext().Language;
                    newRequestJobject["context"] = newContextJobject;

                    // The fallback object is the header itself, while a normal lookup returns a
                    // wrapper whose "ai_hdr_seg" property holds the header.
                    if (bNoRequestJson)
                    {
                        newRequestJobject["ai_hdr_seg"] = detailsJObject;
                    }
                    else
                    {
                        // If the lookup output has no "ai_hdr_seg", the request gets a null header
                        // value.
                        newRequestJobject["ai_hdr_seg"] = detailsJObject.GetValue("ai_hdr_seg");
                    }
                    using (ServiceHelper SVCHelper = new ServiceHelper())
                    {
                        // ServiceHelper reads the service name from the shared user context, so it
                        // must be set before ExecuteService. The new value stays in the context
                        // after the call.
                        AppManager.GetAppManager().GetUserContext().Servicename = Service;
                        await SVCHelper.ExecuteService(new UIContext() { Component = Component }, 0, false, newRequestJobject.ToString());
                        // Each entry of ai_ml_out in the response describes one file to apply,
                        // with a download type and a file path.
                        Download_VM Object_VM = StandardTask_Manager.Deserialize_DLoad_Output(SVCHelper.GetResponse());

                        AppManager.Timber.Log(LogSeverity.INFO, "App Init Response : " + SVCHelper.GetResponse());
                        AppManager.Timber.Log(LogSeverity.INFO, "[SyncHelper.ExecuteStandardDownloadTask] After Executing Download Service Output Count=" + Object_VM.ai_ml_out.Count.ToString());
                        for (int i = 0; i < Object_VM.ai_ml_out.Count; i++)
                        {
                            AppManager.Timber.Log(LogSeverity.INFO, "SyncHelper.ExecuteStandardDownloadTask DLoad Type=" + Object_VM.ai_ml_out[i].dwnld_type + " FilePath=" + Object_VM.ai_ml_out[i].file_path);
                            string FilePath = Object_VM.ai_ml_out[i].file_path;
                            string RelPath = string.Empty;
                            string FileId = Object_VM.ai_ml_out[i].file_path;
                            try
                            {
                                // Splits the path at its last separator. "pkg/db/main.db" becomes
                                // RelPath "pkg\db" and FileId "main.db". A path with no separator
                                // keeps RelPath empty and FileId as the whole path.
                                if (FilePath.Contains('/') || FilePath.Contains('\\'))
                                {
                                    // Forward slashes become backslashes so that one LastIndexOf
                                    // finds the last separator in mixed paths.
                                    string tempFilepath = FilePath.Replace("/", "\\");

                                    // Can only be -1 if the path had no separator, which the test
                                    // above already rules out.
                                    int LastFile = tempFilepath.LastIndexOf('\\');
                                    if (LastFile != -1)
                                    {
                                        RelPath = tempFilepath.Substring(0, LastFile);
                                        FileId = tempFilepath.Substring(LastFile + 1);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                AppManager.Timber.Log(LogSeverity.ERROR, "[SyncHelper.ExecuteStandardDownloadTask] RelPath = " + RelPath + " FileId = " + FileId);
                                AppManager.Timber.Log(LogSeverity.ERROR, "[SyncHelper.ExecuteStandardDownloadTask] Extract RelPath Exception ", e);
                            }

                            // Type "0" updates the app files. The three tests are independent, but
                            // one string can match only one of them, and any other type is skipped
                            // without a log line.
                            if (Object_VM.ai_ml_out[i].dwnld_type.Equals("0"))
                            {
                                await OfflineHelper.UpdateApp(RelPath, FileId, Component);
                            }
                            // Type "1" calls UpdateDB with false, and type "2" calls the same
                            // update with true.
                            if (Object_VM.ai_ml_out[i].dwnld_type.Equals("1"))
                            {
                                await OfflineHelper.UpdateDB(RelPath, FileId, Component, false);
                            }
                            if (Object_VM.ai_ml_out[i].dwnld_type.Equals("2"))
                            {
                                await OfflineHelper.UpdateDB(RelPath, FileId, Component, true);
                            }


                        }
                    }
                }
                else
                {
                    // A blank component or service only writes this log line, and the method still
                    // returns normally.
                    AppManager.Timber.Log(LogSeverity.INFO, "[SyncHelper.ExecuteStandardDownloadTask] Service/Component Name Blank!");
                }
            }
            catch (Exception ve)
            {
                throw ve;
            }
            // The end log runs only when no exception was thrown, because every exception is
            // rethrown above.
            AppManager.Timber.Log(LogSeverity.INFO, "SyncHelper.ExecuteStandardDownloadTask Task " + Task + " [service=" + Service + ",Task=" + Task + "] Ends");
        }
        /// <summary>
        /// Upload takes the whole request body from the local step, adds the user context, and
        /// sends it. Unlike download, a failed local lookup is not caught here, and the service
        /// response is not read.
        /// </summary>
        private static async Task ExecuteStandardUploadTask(string Component, string Service, string Task, string inputs, Dictionary<string, object> AdditionalInputs)
        {
            try
            {
                AppManager.Timber.Log(LogSeverity.INFO, "SyncHelper.ExecuteStandardUploadTask Task " + Task + " [service=" + Service + ",Task=" + Task + "] Starts");
                // The lookup runs even when the component or service is blank, so any side effects
                // of the local step still happen.
                string detailsJson = await LocalDBServiceExecutor.ExecuteOnDBAsync(inputs, new Metadata() { Task = Task, Task_Type = AppConstants.STANDARD_TASK, Service = Service, Component = Component }, AdditionalInputs, true);
                if ((!string.IsNullOrEmpty(Component)) && (!string.IsNullOrEmpty(Service)))
                {
                    // This throws if the local step's output is not a JSON object, and the throw
                    // propagates to the caller.
                    JObject detailsJObject = JObject.Parse(detailsJson);
                    JObject newContextJobject = new JObject();
                    newContextJobject["ou"] = AppManager.GetAppManager().GetUserContext().Ouinstance;
                    newContextJobject["role"] = AppManager.GetAppManager().GetUserContext().Role;
                    newContextJobject["languageid"] = AppManager.GetAppManager().GetUserContext().Language;
                    // Sets "context" on the request, replacing any context the local step already
                    // wrote.
                    detailsJObject["context"] = newContextJobject;
                    using (ServiceHelper SVCHelper = new ServiceHelper())
                    {
                        // Like the download path, this sets the shared service name before calling
                        // the service and leaves it set afterwards.
                        AppManager.GetAppManager().GetUserContext().Servicename = Service;
                        await SVCHelper.ExecuteService(new UIContext() { Component = Component }, 0, false, detailsJObject.ToString());
                    }
                }
            }
            catch (Exception ve)
            {
                throw ve;
            }
            AppManager.Timber.Log(LogSeverity.INFO, "SyncHelper.ExecuteStandardUploadTask Task " + Task + " [service=" + Service + ",Task=" + Task + "] Endss");
        }
        public static void AddDictionaryAsParams(Dictionary<string, object> AdditionalInputs, SqliteCommand c, Dictionary<string, string> BTMap, string ExecutingQuery)
        {
            try
            {
                // An entry whose key does not appear in the SQL is still added as a parameter on
                // the command.
                foreach (var item in AdditionalInputs)
                {
                    string paramName = "@" + item.Key;
                    var Value = item.Value;
                    // A failed text substitution is caught below and logged, but the parameter
                    // bound here stays on the command.
                    c.Parameters.AddWithValue(paramName, Value);
                    try
                    {
                        // As with properties, strings and other types are both shown in single
                        // quotes, and null is shown as 'NULL', in the logged text only.
                        if (Value != null)
                        {
                            if (Value.GetType() == typeof(string))
                                ExecutingQuery = CustomReplace(ExecutingQuery, paramName, "'" + Value?.ToString() + "'", matchCase: false, replaceOnce: false);
                            else
                                ExecutingQuery = CustomReplace(ExecutingQuery, paramName, "'" + Value?.ToString() + "'", matchCase: false, replaceOnce: false);
                        }
                        else
                            ExecutingQuery = CustomReplace(ExecutingQuery, paramName, "'NULL'", matchCase: false, replaceOnce: false);
                    }
                    catch (Exception ex) { AppManager.Timber.Log(LogSeverity.ERROR, "[LocalDBHelper][AddPropertiesAsParams] : " + ex.Message); }
                }
                // Logs the query text after all dictionary values have been filled in.
                AppManager.Timber.Log(LogSeverity.INFO, "SyncHelper:AddDictionaryAsParams::" + ExecutingQuery);

            }
            catch (Exception ve)
            {
                throw ve;
            }
        }
        private static string CustomReplace(string srcText, string toFind, string toReplace, bool matchCase, bool replaceOnce)
        {
            try
            {
                // Case is ignored by default, so "@ID" and "@id" both match.
                var stringComparison = StringComparison.OrdinalIgnoreCase;
                if (matchCase)
                    stringComparison = StringComparison.Ordinal;

                int pos;
                int startIndex = 0;

                while (true)
                {
                    // The search starts after the last inserted text, so a replacement that
                    // contains toFind is not matched again.
                    if ((pos = srcText.IndexOf(toFind, startIndex, stringComparison)) > -1)
                    {
                        // The match is removed and the new text inserted at the same spot, so the
                        // text before it does not move.
                        srcText = srcText.Remove(pos, toFind.Length);
                        srcText = srcText.Insert(pos, toReplace);
                        // For "a=@p and b=@p", the first match sits at index 2. After inserting
                        // "'x'", startIndex becomes 5, and the next search starts right after the
                        // inserted text.
                        startIndex = pos + toReplace.Length;
                        if (replaceOnce)
                            break;
                    }
                    else
                        break;
                }

            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown, so the caller gets the text as it stood at
                // that point.
                AppManager.Timber.Log("SyncHelper.CustomReplace Exception=" + ex.Message);
            }
            // When nothing matches, the input string is returned unchanged.
            return srcText;
        }
    }

}
