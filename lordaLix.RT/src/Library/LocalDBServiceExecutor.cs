/*
 * Runs local SQLite work for the app one request at a time. Callers either pass a view-model
 * object or a JSON request, and the request is put on a shared static queue. A queue event starts
 * a worker that takes items off one by one. For each item the worker reads the ordered query list
 * for the task from task_query_meta and the column-to-field maps from task_bt_mapping. It then
 * runs every query inside a single transaction. For JSON requests the results are written into a
 * JSON response string, and the caller's task is completed or failed on the queued model itself.
 */
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace lordaLix.RT.Library
{
    /// <summary>
    /// All members are static apart from one instance field, so every caller shares one queue and
    /// one ExecutingQuery string.
    /// </summary>
    public class LocalDBServiceExecutor
    {
        /// <summary>
        /// Holds pending requests in arrival order; items are either plain DBQueueModel view-model
        /// requests or the DBQueueJsonModel subtype, and the worker tells them apart with a type
        /// check.
        /// </summary>
        private static ObservableQueue<Models.DBQueueModel> ExecutionQueue;
        /// <summary>
        /// Set to each metadata query's text just before it runs, then rewritten by BindContext,
        /// AddPropertiesAsParams and AddDictionaryAsParams with quoted parameter values so log
        /// lines show a readable query; because it is static and public, the last query of any
        /// request overwrites it.
        /// </summary>
        public static string ExecutingQuery = string.Empty;
        private string[] strInfo;

        /// <summary>
        /// Runs once before first use, so the queue and its event handler exist before any
        /// ExecuteOnDBAsync call can enqueue.
        /// </summary>
        static LocalDBServiceExecutor()
        {
            ExecutionQueue = new ObservableQueue<Models.DBQueueModel>();
            // The handler is an async lambda attached to an event, so its task is not awaited by
            // whoever raises QueueStateChanged; PrepareForTransaction therefore swallows its own
            // exceptions instead of letting them escape into the raiser.
            ExecutionQueue.QueueStateChanged += async (s, e) => await PrepareForTransaction();
        }

        #region ExecuteOnDBAsync

        /// <summary>
        /// Wraps a JSON request, its task metadata and optional extra inputs in a DBQueueJsonModel,
        /// queues it and hands back the task from the model's WaitHandler, which the worker
        /// finishes later through TaskCompleted (with the response JSON) or TaskFailed; throwNoBT
        /// travels with the model down to FetchResponseFromDb, where it decides whether an unmapped
        /// result column is an error.
        /// </summary>
        public static Task<string> ExecuteOnDBAsync(string ObjectJson, Metadata TaskMetadata, Dictionary<string, object> AdditionalInputs = null, bool throwNoBT = true)
        {
            try
            {
                var JsonModel = new Models.DBQueueJsonModel(ObjectJson, TaskMetadata, AdditionalInputs, throwNoBT);
                ExecutionQueue.Enqueue(JsonModel);
                // Returned before any database work has happened; the caller learns the outcome
                // only by awaiting this task.
                return JsonModel.WaitHandler().Task;
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.ExecuteOnDBAsync(DBQJ)] Exception ", e);
                throw e;
            }
        }

        /// <summary>
        /// Queues a request that runs the named task against a view-model object; the task string
        /// and component are stored on the model and later used as the task_name lookup key and the
        /// connection selector, and the result completes with an empty string on success.
        /// </summary>
        public static Task<string> ExecuteOnDBAsync(VMBase Object_VM, string Task, string Component, Dictionary<string, object> AdditionalInputs = null)
        {
            try
            {
                if (Task == "UPD_FAILED_SYNC_STATUS")
                {
                    AppManager.Timber.Log(LogSeverity.DEBUG, "[LDSE.ExecuteOnDBAsync(VM)] UPD_FAILED_SYNC_STATUS ");
                }

                // The last argument is fixed to true here, unlike the JSON overload, which
                // forwards the caller's throwNoBT.
                var Model = new Models.DBQueueModel(Object_VM, Task, Component, AdditionalInputs, true);
                ExecutionQueue.Enqueue(Model);
                return Model.WaitHandler().Task;
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.ExecuteOnDBAsync(VM)] Exception ", e);
                throw e;
            }
        }

        /// <summary>
        /// Drains the queue: takes one item, awaits its full execution, then calls itself for the
        /// next, so items within one drain run strictly one after another and in order; when the
        /// queue is empty it calls QueueAvailable so the queue can mark itself idle.
        /// </summary>
        private static async Task PrepareForTransaction()
        {   //never rethrow Exception here, to avoid breaking of the Concurrent execution stream
            try
            {
                if (ExecutionQueue.Count > 0)
                {
                    // Awaiting here before recursing is what keeps two requests from sharing the
                    // connection and transaction at the same time within this drain.
                    await ExecuteOnDBAsync(ExecutionQueue.Dequeue());
                    // Recursion depth grows by one per queued item in a single drain, e.g. five
                    // items queued back to back give five nested awaits before the empty-queue
                    // branch is reached.
                    await PrepareForTransaction();
                }
                else
                {
                    // Reached only when nothing is left; without this signal the queue would have
                    // no shown way of learning that the worker has finished.
                    ExecutionQueue.QueueAvailable();
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.PrepareForTransaction] Exception ", e);
            }
        }

        /// <summary>
        /// Checks that the request can run and dispatches it to the matching GetQueryListAsync
        /// overload; any failure, including those raised by the awaited work, is logged and
        /// reported through TaskFailed on the same model so its waiting caller is released rather
        /// than left pending.
        /// </summary>
        private static async Task ExecuteOnDBAsync(Models.DBQueueModel CurrentExecution)
        {
            try
            {
                if (CurrentExecution is Models.DBQueueJsonModel)
                {
                    // JSON requests must parse before any connection or transaction is opened;
                    // invalid text fails the request without touching the database.
                    if (LocalDBServiceHelper.IsValidJson((CurrentExecution as Models.DBQueueJsonModel).ExecutionJson()))
                    {
                        await GetQueryListAsync(CurrentExecution as Models.DBQueueJsonModel);
                    }
                    else
                    {
                        throw new Exception("Invalid Request Json");
                    }
                }
                else
                {
                    // View-model requests need the target object, because the metadata queries
                    // read from or write into it.
                    if (CurrentExecution.ExecutionObject() != null)
                    {
                        await GetQueryListAsync(CurrentExecution);
                    }
                    else
                    {
                        throw new Exception("Object_VM can't be null");
                    }
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.ExecuteOnDBAsync(DBQ)] Exception ", e);
                CurrentExecution.TaskFailed(e);
            }
        }

        /// <summary>
        /// Runs every query listed for the model's task name against its view-model object inside
        /// one transaction; select queries fill the object and all other query types update the
        /// database from it, then the model is completed with an empty string or failed with the
        /// caught exception.
        /// </summary>
        private static Task GetQueryListAsync(Models.DBQueueModel model)
        {
            try
            {
                // The work runs on a thread-pool task; an exception thrown inside it, such as the
                // missing-database one below, faults the returned task and surfaces at the await
                // in ExecuteOnDBAsync(DBQueueModel), which reports it through TaskFailed.
                return Task.Run(async () =>
                {
                    // The component decides which database is used; a null connection means
                    // nothing can run, so no transaction is started in that case.
                    SqliteConnection Connection = AppDBConnectionFactory.GetConnection(model.Component);
                    if (Connection != null)
                    {
                        VMBase Object_VM = model.ExecutionObject();
                        string TaskName = model.TaskName;

                        // A single transaction spans all queries of the task, so a failure in,
                        // say, the third of four queries undoes the first two as well.
                        SqliteTransaction CurrentTransaction = Connection.BeginTransaction();

                        var QueryMetadata = new List<QueryMetadata>();
                        try
                        {
                            using (var command = Connection.CreateCommand())
                            {
                                // Loads the ordered steps of the task; each row names a query, its
                                // type (S for select, anything else treated as an update here),
                                // whether it runs once or per array item, the SQL text and the
                                // control name.
                                command.CommandText = "SELECT query_no, query_type, instance, query_string, control FROM task_query_meta NOLOCK WHERE task_name = @task_name";
                                command.Parameters.AddWithValue("@task_name", TaskName);

                                var dataReader = command.ExecuteReader();
                                int count = dataReader.FieldCount;
                                // Reads rows for the current result set and keeps looping while
                                // the reader reports rows.
                                do
                                {
                                    while (dataReader.Read())
                                    {
                                        var CQueryObj = new QueryMetadata();
                                        CQueryObj.TaskName = TaskName;
                                        // A NULL column becomes 0 for the number and null for the
                                        // strings, so later code must cope with null QueryType,
                                        // Instance, QueryString and Control values.
                                        CQueryObj.QueryNo = dataReader.IsDBNull(0) ? 0 : dataReader.GetInt32(0);
                                        CQueryObj.QueryType = dataReader.IsDBNull(1) ? null : dataReader.GetString(1);
                                        CQueryObj.Instance = dataReader.IsDBNull(2) ? null : dataReader.GetString(2);
                                        CQueryObj.QueryString = dataReader.IsDBNull(3) ? null : dataReader.GetString(3);
                                        CQueryObj.Control = dataReader.IsDBNull(4) ? null : dataReader.GetString(4);

                                        QueryMetadata.Add(CQueryObj);
                                    }
                                } while (dataReader.HasRows);
                                dataReader.Close();
                                dataReader = null;
                            }

                            // An empty list is only logged; the loop below then does nothing and
                            // the request still commits and completes successfully. The message
                            // hints that a task name with stray spaces will not match any row.
                            if (QueryMetadata.Count == 0)
                            {
                                AppManager.Timber.Log(LogSeverity.INFO, $"[LDSE.GetQueryListAsync(DBQ)] Either Task/Query Not Available Or Check For Additional Space In TaskName For '{TaskName}'");
                            }

                            foreach (var CQuery in QueryMetadata)
                            {
                                // Stored before running so a failure can be traced to the query
                                // that was executing.
                                ExecutingQuery = CQuery.QueryString;

                                // Select queries read into the view-model; every other type is
                                // passed to UpdateObjectToDb, so there is no third path in this
                                // overload.
                                if (CQuery.QueryType.Equals("S", StringComparison.OrdinalIgnoreCase))
                                {
                                    await LocalDBHelper.FectchObjectFromDb(Connection, Object_VM, CQuery, model.GetAdditionalInputs());
                                }
                                else
                                {
                                    await LocalDBHelper.UpdateObjectToDb(Connection, Object_VM, CQuery, model.GetAdditionalInputs());
                                }
                            }

                            // Committing before TaskCompleted means the caller is released only
                            // after the changes are durable.
                            CurrentTransaction.Commit();
                            model.TaskCompleted("");
                        }
                        catch (Exception ex)
                        {
                            // Rollback comes first so the failed request leaves no partial writes,
                            // then the model carries the original exception to the caller.
                            CurrentTransaction.Rollback();
                            model.TaskFailed(ex);
                        }
                    }
                    else
                    {
                        throw new Exception("No Database found!");
                    }
                });
            }
            catch (Exception e)
            {
                // This handler only sees exceptions raised while starting Task.Run; both branches
                // log the same way and rethrow.
                if (e.Message.Equals("No Database found!", StringComparison.OrdinalIgnoreCase))
                {
                    AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.GetQueryListAsync(DBQ)] Exception ", e);
                }
                else
                {
                    AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.GetQueryListAsync(DBQ)] Exception ", e);
                }
                throw e;
            }
        }

        /// <summary>
        /// Runs the task named in the request metadata against the JSON request inside one
        /// transaction and builds a JSON response string; the response layout depends on whether
        /// the task type equals AppConstants.STANDARD_TASK. On success the model completes with
        /// that string; on a validation error or any other exception the transaction is rolled back
        /// and the model is failed.
        /// </summary>
        private static Task GetQueryListAsync(Models.DBQueueJsonModel CurrentExecution)
        {
            try
            {
                var TaskMetadata = new Metadata();
                return Task.Run(async () =>
                {
                    // The metadata from the queued model supplies the task name, the component
                    // used to pick the connection, and the context values bound by BindContext.
                    TaskMetadata = CurrentExecution.TaskMetadata;
                    SqliteConnection Connection = AppDBConnectionFactory.GetConnection(TaskMetadata.Component);
                    if (Connection != null)
                    {
                        string RequestJson = CurrentExecution.ExecutionJson();
                        // All queries of the request share this transaction, so a
                        // ValidationException from a later VM query also undoes writes made by
                        // earlier update queries.
                        SqliteTransaction CurrentTransaction = Connection.BeginTransaction();
                        AppManager.Timber.Log(LogSeverity.INFO, $"[LDSE.GetQueryListAsync(DBQJ)]New Transaction Started: {TaskMetadata.Task}");
                        // Collects the response JSON; the writers below write into it through a
                        // StringWriter, and its final text is what the caller receives.
                        var sb = new System.Text.StringBuilder();
                        var QueryMetadata = new List<QueryMetadata>();
                        try
                        {
                            using (var command = Connection.CreateCommand())
                            {
                                command.CommandText = "SELECT query_no, query_type, instance, query_string, control FROM task_query_meta NOLOCK WHERE task_name = @task_name";
                                command.Parameters.AddWithValue("@task_name", TaskMetadata.Task);

                                // Same metadata read as the view-model overload, using the
                                // asynchronous reader API.
                                using (var dataReader = await command.ExecuteReaderAsync() as SqliteDataReader)
                                {
                                    int count = dataReader.FieldCount;
                                    do
                                    {
                                        while (await dataReader.ReadAsync())
                                        {
                                            var CQueryObj = new QueryMetadata();
                                            CQueryObj.TaskName = TaskMetadata.Task;
                                            CQueryObj.QueryNo = dataReader.IsDBNull(0) ? 0 : dataReader.GetInt32(0);
                                            CQueryObj.QueryType = dataReader.IsDBNull(1) ? null : dataReader.GetString(1);
                                            CQueryObj.Instance = dataReader.IsDBNull(2) ? null : dataReader.GetString(2);
                                            CQueryObj.QueryString = dataReader.IsDBNull(3) ? null : dataReader.GetString(3);
                                            CQueryObj.Control = dataReader.IsDBNull(4) ? null : dataReader.GetString(4);

                                            QueryMetadata.Add(CQueryObj);
                                        }
                                    } while (dataReader.HasRows);
                                }
                            }
                            // Created for both task-type branches so whichever branch runs writes
                            // into the same builder.
                            StringWriter sw = new StringWriter(sb);
                            if (QueryMetadata.Count == 0)
                            {
                                AppManager.Timber.Log(LogSeverity.INFO, $"[LDSE.GetQueryListAsync(DBQJ)] Either Task/Query Not Available Or Check For Additional Space In TaskName  For '{TaskMetadata.Task}'");
                            }
                            // Standard tasks support only S and VM query types; queries of any
                            // other type are skipped in this branch, and _hSeg is used only to
                            // detect validation errors, never written to the response.
                            if (TaskMetadata.Task_Type.Equals(AppConstants.STANDARD_TASK))
                            {
                                // Case-insensitive keys mean an output field named Error_ID is
                                // still found by the error_id lookup.
                                var _hSeg = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                                using (JsonTextWriter writer = new JsonTextWriter(sw))
                                {
                                    writer.WriteStartObject();
                                    foreach (var CQuery in QueryMetadata)
                                    {
                                        ExecutingQuery = CQuery.QueryString;

                                        // S queries are handed to SyncHelper with the shared
                                        // writer, which writes their results into the response
                                        // object being built.
                                        if (CQuery.QueryType.Equals("S", StringComparison.OrdinalIgnoreCase))//Single
                                        {
                                            await SyncHelper.FetchResponseFromDb(Connection, null, CQuery, writer, ExecutingQuery, CurrentExecution.GetAdditionalInputs());
                                        }
                                        else if (CQuery.QueryType.Equals("VM", StringComparison.OrdinalIgnoreCase))//VM
                                        {
                                            // VM queries collect their output fields into _hSeg
                                            // and stop at the first row that yields an error_id.
                                            await FetchVMResponseFromDb(Connection, RequestJson, CQuery, _hSeg, TaskMetadata, CurrentExecution.GetAdditionalInputs());
                                            // A present but empty error_id does not fail the
                                            // request; only a non-empty value becomes a
                                            // ValidationException.
                                            if (_hSeg.ContainsKey("error_id") && _hSeg["error_id"] != null)
                                            {
                                                string errorCode = _hSeg["error_id"].ToString();
                                                if (!string.IsNullOrEmpty(errorCode))
                                                {
                                                    var ve = new Models.ValidationException(errorCode);
                                                    // Details are looked up on the same connection while
                                                    // the transaction is still open, before the throw
                                                    // triggers the rollback below.
                                                    await ve.FetchDetails(Connection, RequestJson, TaskMetadata);
                                                    throw ve;
                                                }
                                            }
                                        }
                                    }
                                    writer.WriteEndObject();
                                }
                            }
                            else
                            {
                                // Non-standard tasks accept S, VM, SM and update queries, and end
                                // the response with status, the collected _hseg fields and any
                                // success messages.
                                Dictionary<string, object> _hSeg;

                                using (JsonTextWriter writer = new JsonTextWriter(sw))
                                {
                                    writer.WriteStartObject();
                                    // Case-sensitive here, unlike the standard branch, so error_id
                                    // must match the column mapping exactly.
                                    _hSeg = new Dictionary<string, object>();
                                    // Each SM result adds one {code, desc} entry; unlike a VM
                                    // error, it does not stop the request.
                                    var Informations = new List<Dictionary<string, object>>();
                                    foreach (var CQuery in QueryMetadata)
                                    {
                                        ExecutingQuery = CQuery.QueryString;

                                        if (CQuery.QueryType.Equals("S", StringComparison.OrdinalIgnoreCase))//Single
                                        {
                                            // In this branch a single-instance S query writes its
                                            // mapped columns into _hSeg, while a multi-instance
                                            // one writes an array property named by its control
                                            // into the response.
                                            await FetchResponseFromDb(Connection, RequestJson, CQuery, _hSeg, writer, TaskMetadata, CurrentExecution.GetAdditionalInputs(), CurrentExecution.throwNoBT);
                                        }
                                        else if (CQuery.QueryType.Equals("VM", StringComparison.OrdinalIgnoreCase))//VM
                                        {
                                            // VM queries here use the same reader as S queries, so
                                            // every returned row is mapped and none stops early,
                                            // unlike FetchVMResponseFromDb.
                                            await FetchResponseFromDb(Connection, RequestJson, CQuery, _hSeg, writer, TaskMetadata, CurrentExecution.GetAdditionalInputs(), CurrentExecution.throwNoBT);
                                            if (_hSeg.ContainsKey("error_id") && _hSeg["error_id"] != null)
                                            {
                                                string errorCode = _hSeg["error_id"].ToString();
                                                if (!string.IsNullOrEmpty(errorCode))
                                                {
                                                    var ve = new Models.ValidationException(errorCode);
                                                    await ve.FetchDetails(Connection, RequestJson, TaskMetadata);
                                                    throw ve;
                                                }
                                            }
                                        }
                                        else if (CQuery.QueryType.Equals("SM", StringComparison.OrdinalIgnoreCase))//Success Manager
                                        {
                                            // An SM query is read like the others; a non-empty
                                            // error_id is turned into a success message instead of
                                            // an exception.
                                            await FetchResponseFromDb(Connection, RequestJson, CQuery, _hSeg, writer, TaskMetadata, CurrentExecution.GetAdditionalInputs(), CurrentExecution.throwNoBT);
                                            if (_hSeg.ContainsKey("error_id") && _hSeg["error_id"] != null)
                                            {
                                                string errorCode = _hSeg["error_id"].ToString();
                                                if (!string.IsNullOrEmpty(errorCode))
                                                {
                                                    var sm = new Models.SuccessException(errorCode);
                                                    await sm.FetchDetails(Connection, RequestJson, TaskMetadata);
                                                    var dt = new Dictionary<string, object>();
                                                    dt["code"] = errorCode;
                                                    // The description comes from FetchDetails, so it
                                                    // must be awaited before this line reads
                                                    // ErrorDescription.
                                                    dt["desc"] = sm.ErrorDescription;
                                                    Informations.Add(dt);

                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any query type other than S, VM or SM is treated as
                                            // a write and run against the request values.
                                            await UpdateRequestToDb(Connection, RequestJson, CQuery, TaskMetadata, CurrentExecution.GetAdditionalInputs());
                                        }
                                    }
                                    // Written after any array properties from multi queries, so a
                                    // response may look like
                                    // {"items":[...],"_hseg":{...},"status":"service_success","informations":[{"code":"...","desc":"..."}]}.
                                    if (_hSeg.Count > 0)
                                    {
                                        writer.WritePropertyName("_hseg");
                                        // WriteRawValue inserts the already serialized dictionary
                                        // as-is, so its values keep the types read from the
                                        // database.
                                        writer.WriteRawValue(JsonConvert.SerializeObject(_hSeg));
                                    }
                                    // Written unconditionally, so every response that reaches the
                                    // commit carries status service_success.
                                    writer.WritePropertyName("status");
                                    writer.WriteValue("service_success");
                                    if (Informations.Count > 0)
                                    {
                                        writer.WritePropertyName("informations");
                                        writer.WriteRawValue(JsonConvert.SerializeObject(Informations));
                                    }
                                    writer.WriteEndObject();
                                }

                            }
                            // Commit happens only after the whole response has been written, so a
                            // serialization or query failure anywhere above rolls everything back.
                            CurrentTransaction.Commit();
                            AppManager.Timber.Log(LogSeverity.DEBUG, $"[LDSE.GetQueryListAsync(DBQJ)] Request JSON = {sb.ToString()}");
                            AppManager.Timber.Log(LogSeverity.INFO, $"[LDSE.GetQueryListAsync(DBQJ)] Request JSON Length = {sb.Length.ToString()}");
                            AppManager.Timber.Log(LogSeverity.INFO, $"[LDSE.GetQueryListAsync(DBQJ)] Transaction Succesfully Committed: {TaskMetadata.Task}");
                            // The caller's awaited task receives the full response JSON text.
                            CurrentExecution.TaskCompleted(sb.ToString());
                        }
                        catch (Models.ValidationException er)
                        {
                            // This clause must stay before the general one; it reports the
                            // validation failure, whose details were fetched while the transaction
                            // was open, after rolling back.
                            CurrentTransaction.Rollback();
                            AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.GetQueryListAsync(DBQJ)] ValidationException ", er);
                            CurrentExecution.TaskFailed(er);
                        }
                        catch (Exception ex)
                        {
                            CurrentTransaction.Rollback();
                            AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.GetQueryListAsync(DBQJ)] Exception ", ex);
                            CurrentExecution.TaskFailed(ex);
                        }
                    }
                    else
                    {
                        // Thrown inside the task, so it faults the task that
                        // ExecuteOnDBAsync(DBQueueModel) awaits rather than reaching the catch
                        // below.
                        throw new Exception("No Database found!");
                    }
                });
            }
            catch (Exception e)
            {
                if (e.Message.Contains("No Database found!"))
                {
                    AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.GetQueryListAsync(DBQ)] Exception ", e);
                }
                else
                {
                    AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.GetQueryListAsync(DBQJ)] Exception ", e);
                }
                throw e;
            }

        }

        /// <summary>
        /// Runs one write query from a JSON request: values from the request's _hseg object and
        /// from AdditionalInputs are bound as parameters, then the query runs once for a single
        /// instance or once per element of the control array for a multi instance.
        /// </summary>
        private static async Task UpdateRequestToDb(SqliteConnection Connection, string RequestJson, QueryMetadata currentQuery, Metadata TaskMetadata, Dictionary<string, object> AdditionalInputs = null)
        {
            int RowCount;

            try
            {
                // Both maps are filled by GetControlBTMaps; only the input map is used here,
                // turning request field names into SQL parameter names.
                var InBTMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var OutBTMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                await GetControlBTMaps(Connection, currentQuery.TaskName, currentQuery.QueryNo, InBTMap, OutBTMap);
                using (var command = Connection.CreateCommand())
                {
                    using (LocalDBServiceHelper SVCHelper = new LocalDBServiceHelper(RequestJson))
                    {
                        command.CommandText = currentQuery.QueryString;
                        // Binds the user and task context parameters before any request values are
                        // added.
                        BindContext(command, TaskMetadata);
                        // Binds the top-level _hseg fields first; for multi queries these values
                        // are shared by every array element executed below.
                        if (SVCHelper.SetTokenPointer("_hseg", false))
                        {
                            AddPropertiesAsParams(SVCHelper, command, InBTMap);
                        }

                        // Extra inputs are bound by their own key names, e.g. key batch_no becomes
                        // @batch_no.
                        if (AdditionalInputs != null)
                        {
                            AddDictionaryAsParams(AdditionalInputs, command, InBTMap);
                        }

                        // A multi query needs a control name, which names the request array to
                        // walk; if that array is not found, nothing runs.
                        if (currentQuery.Instance.Equals("multi", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(currentQuery.Control))
                        {
                            if (SVCHelper.SetTokenPointer(currentQuery.Control, true))
                            {
                                // Each element's fields are bound and the command executed once,
                                // so an array of three items gives three executions of the same
                                // SQL.
                                while (SVCHelper.RequestArrayHasNext())
                                {
                                    AddPropertiesAsParams(SVCHelper, command, InBTMap);
                                    AppManager.Timber.Log(LogSeverity.INFO, "[LDSE.UpdateRequestToDb] Multi_Ins ExecutingQuery=" + ExecutingQuery);
                                    RowCount = await command.ExecuteNonQueryAsync();
                                    AppManager.Timber.Log(LogSeverity.INFO, "[LDSE.UpdateRequestToDb] Resulting RowCount: " + RowCount.ToString());
                                }
                            }
                        }
                        else if (currentQuery.Instance.Equals("single", StringComparison.OrdinalIgnoreCase))
                        {
                            // Instance values other than single or multi (or multi without a
                            // control) run nothing and return without error.
                            AppManager.Timber.Log(LogSeverity.INFO, "[LDSE.UpdateRequestToDb] Single_Ins ExecutingQuery=" + ExecutingQuery);
                            RowCount = await command.ExecuteNonQueryAsync();
                            AppManager.Timber.Log(LogSeverity.INFO, "[LDSE.UpdateRequestToDb] Resulting RowCount: " + RowCount.ToString());
                        }
                    }
                }
            }
            catch (SqliteException srex)
            {
                if (srex.ErrorCode.Equals(SQLiteErrorCode.Constraint))//This error code is the generic response for SQLite Constraint. Eg:- Violation of FKeys and Unique Indexes. The extended error code is more descriptive, but this one's enough for the UI to identify
                {
                    string[] msg;
                    // SQLite's message is split into lines; the second line, when present and
                    // non-empty, becomes the exception text passed upward.
                    msg = srex.Message.Split('\n');
                    if (!string.IsNullOrEmpty(msg[1]))
                        throw new Exception(msg[1].ToString());
                    else
                        throw new Exception(srex.Message.ToString());
                }
                else
                {
                    throw new Exception(srex.Message.ToString());
                }
            }
            catch (Exception e)
            {
                // Exceptions that are not SqliteException are logged and rethrown as a plain
                // Exception carrying only the message.
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.UpdateRequestToDb] Exception " + e.Message);
                throw new Exception(e.Message.ToString());
            }
        }

        /// <summary>
        /// Runs one read query for a JSON request, binding context, the request's _hseg fields and
        /// AdditionalInputs; a single instance copies mapped columns into _hSeg, while a multi
        /// instance with a control writes a JSON array under that control name to JsonWriter.
        /// </summary>
        public static async Task FetchResponseFromDb(SqliteConnection Connection, string RequestJson, QueryMetadata currentQuery, Dictionary<string, object> _hSeg, JsonTextWriter JsonWriter, Metadata TaskMetadata, Dictionary<string, object> AdditionalInputs = null, bool throwNoBT = true)
        {
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    using (LocalDBServiceHelper SVCHelper = new LocalDBServiceHelper(RequestJson))
                    {
                        command.CommandText = currentQuery.QueryString;
                        BindContext(command, TaskMetadata);

                        var InBTMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        var OutBTMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        // The output map turns result column names into response field names; for
                        // example, with flow 2, param customer_id and bt CustomerId, a column
                        // customer_id is written as CustomerId.
                        await GetControlBTMaps(Connection, currentQuery.TaskName, currentQuery.QueryNo, InBTMap, OutBTMap);

                        // Parameters come from the request's _hseg object, renamed through the
                        // input map.
                        if (SVCHelper.SetTokenPointer("_hseg", false))
                        {
                            AddPropertiesAsParams(SVCHelper, command, InBTMap);
                        }

                        // Bound after the request fields.
                        if (AdditionalInputs != null)
                        {
                            AddDictionaryAsParams(AdditionalInputs, command, InBTMap);
                        }

                        // The query runs once; unlike UpdateRequestToDb there is no per-element
                        // loop over a request array here.
                        using (SqliteDataReader dataReader = await command.ExecuteReaderAsync() as SqliteDataReader)
                        {
                            // A null or empty instance runs the query but uses none of its rows.
                            if (!string.IsNullOrEmpty(currentQuery.Instance))
                            {
                                // For single, every returned row writes into the same _hSeg keys,
                                // so with several rows the last row's values win.
                                if (currentQuery.Instance.Equals("single", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (dataReader.HasRows)
                                    {
                                        int count = dataReader.FieldCount;
                                        do
                                        {
                                            while (await dataReader.ReadAsync())
                                            {
                                                for (int i = 0; i < count; i++)
                                                {
                                                    if (OutBTMap.ContainsKey(dataReader.GetName(i)))
                                                    {
                                                        // NULL values become empty strings so downstream
                                                        // JSON never carries nulls for mapped fields.
                                                        _hSeg[OutBTMap[dataReader.GetName(i)]] = dataReader[dataReader.GetName(i)] == DBNull.Value ? "" : dataReader[dataReader.GetName(i)];
                                                    }
                                                    else
                                                    {
                                                        // With throwNoBT true, a column absent from the
                                                        // output map fails the whole request; with false,
                                                        // the raw column name is used as the key.
                                                        if (throwNoBT)
                                                        {
                                                            throw new Exception("No Out BTMap found for param: " + dataReader.GetName(i));
                                                        }
                                                        else
                                                        {
                                                            _hSeg[dataReader.GetName(i)] = dataReader[dataReader.GetName(i)] == DBNull.Value ? "" : dataReader[dataReader.GetName(i)];
                                                        }
                                                    }
                                                }
                                            }
                                        } while (dataReader.HasRows);
                                    }
                                }
                                else if (currentQuery.Instance.Equals("multi", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(currentQuery.Control))
                                {

                                    // The property and an array are written even when the query
                                    // returns no rows, giving an empty array such as "lines":[].
                                    JsonWriter.WritePropertyName(currentQuery.Control);
                                    JsonWriter.WriteStartArray();
                                    if (dataReader.HasRows)
                                    {
                                        int count = dataReader.FieldCount;
                                        do
                                        {
                                            while (await dataReader.ReadAsync())
                                            {
                                                // One JSON object per row, with the same mapping and
                                                // NULL-to-empty rules as the single case.
                                                JsonWriter.WriteStartObject();
                                                for (int i = 0; i < count; i++)
                                                {
                                                    if (OutBTMap.ContainsKey(dataReader.GetName(i)))
                                                    {
                                                        JsonWriter.WritePropertyName(OutBTMap[dataReader.GetName(i)]);
                                                        JsonWriter.WriteValue(dataReader[dataReader.GetName(i)] == DBNull.Value ? "" : dataReader[dataReader.GetName(i)]);
                                                    }
                                                    else
                                                    {
                                                        if (throwNoBT)
                                                        {
                                                            throw new Exception("No Out BTMap found for param: " + dataReader.GetName(i));
                                                        }
                                                        else
                                                        {
                                                            JsonWriter.WritePropertyName(dataReader.GetName(i));
                                                            JsonWriter.WriteValue(dataReader[dataReader.GetName(i)] == DBNull.Value ? "" : dataReader[dataReader.GetName(i)]);
                                                        }
                                                    }
                                                }
                                                JsonWriter.WriteEndObject();
                                            }
                                        } while (dataReader.HasRows);
                                    }
                                    JsonWriter.WriteEndArray();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.FetchResponseFromDb] Exception " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Runs a validation query and stops at the first result row after which _hSeg holds an
        /// error_id; a single instance runs the query once, a multi instance runs it once per
        /// element of the control array until a row flags an error.
        /// </summary>
        public static async Task FetchVMResponseFromDb(SqliteConnection Connection, string RequestJson, QueryMetadata currentQuery, Dictionary<string, object> _hSeg, Metadata TaskMetadata, Dictionary<string, object> AdditionalInputs = null)
        {
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    using (var SVCHelper = new LocalDBServiceHelper(RequestJson))
                    {
                        command.CommandText = currentQuery.QueryString;
                        BindContext(command, TaskMetadata);

                        var InBTMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        var OutBTMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        // Every result column must be in the output map, since this method has no
                        // throwNoBT fallback and throws for any unmapped column.
                        await GetControlBTMaps(Connection, currentQuery.TaskName, currentQuery.QueryNo, InBTMap, OutBTMap);

                        if (SVCHelper.SetTokenPointer("_hseg", false))
                        {
                            AddPropertiesAsParams(SVCHelper, command, InBTMap);
                        }

                        if (AdditionalInputs != null)
                        {
                            AddDictionaryAsParams(AdditionalInputs, command, InBTMap);
                        }
                        AppManager.Timber.Log(LogSeverity.INFO, "[LDSE.FetchVMResponseFromDb]ExecutingQuery=" + ExecutingQuery);

                        // Shared by both branches so the first error found ends all remaining
                        // reading.
                        bool vmFound = false;

                        if (!string.IsNullOrEmpty(currentQuery.Instance))
                        {
                            if (currentQuery.Instance.Equals("single", StringComparison.OrdinalIgnoreCase))
                            {
                                using (SqliteDataReader dataReader = await command.ExecuteReaderAsync() as SqliteDataReader)
                                {
                                    // Rows are copied into _hSeg one by one; an error_id key
                                    // appearing after any row ends the read.
                                    if (dataReader.HasRows && !vmFound)
                                    {
                                        int count = dataReader.FieldCount;
                                        do
                                        {
                                            while (await dataReader.ReadAsync())
                                            {
                                                for (int i = 0; i < count; i++)
                                                {
                                                    if (OutBTMap.ContainsKey(dataReader.GetName(i)))
                                                    {
                                                        _hSeg[OutBTMap[dataReader.GetName(i)]] = dataReader[dataReader.GetName(i)] == DBNull.Value ? "" : dataReader[dataReader.GetName(i)];
                                                    }
                                                    else
                                                    {
                                                        throw new Exception("No Out BTMap found for param: " + dataReader.GetName(i));
                                                    }
                                                }
                                                // Only the presence of the key is checked here; the
                                                // caller decides whether its value counts as a real
                                                // error.
                                                if (_hSeg.ContainsKey("error_id"))
                                                {
                                                    vmFound = true;
                                                    break;
                                                }
                                            }
                                        } while (dataReader.HasRows && !vmFound);
                                    }
                                }
                            }
                            else if (currentQuery.Instance.Equals("multi", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(currentQuery.Control) && SVCHelper.SetTokenPointer(currentQuery.Control, true))
                            {
                                // Each request element is bound and executed in turn, e.g. for
                                // three elements where the second yields error_id, the third is
                                // never run.
                                while (SVCHelper.RequestArrayHasNext() && !vmFound)
                                {
                                    AddPropertiesAsParams(SVCHelper, command, InBTMap);
                                    // The reader is disposed before the next element is bound,
                                    // since the same command object is reused for every execution.
                                    using (SqliteDataReader dataReader = await command.ExecuteReaderAsync() as SqliteDataReader)
                                    {
                                        if (dataReader.HasRows)
                                        {
                                            int count = dataReader.FieldCount;
                                            do
                                            {
                                                while (await dataReader.ReadAsync())
                                                {
                                                    for (int i = 0; i < count; i++)
                                                    {
                                                        if (OutBTMap.ContainsKey(dataReader.GetName(i)))
                                                        {
                                                            _hSeg[OutBTMap[dataReader.GetName(i)]] = dataReader[dataReader.GetName(i)] == DBNull.Value ? "" : dataReader[dataReader.GetName(i)];
                                                        }
                                                        else
                                                        {
                                                            throw new Exception("No Out BTMap found for param: " + dataReader.GetName(i));
                                                        }
                                                    }
                                                    if (_hSeg.ContainsKey("error_id"))
                                                    {
                                                        vmFound = true;
                                                        break;
                                                    }
                                                }
                                            } while (dataReader.HasRows && !vmFound);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.FetchVMResponseFromDb]Exception " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Walks the properties at the helper's current token position and binds each one whose
        /// name appears in the map, using the mapped name with an @ prefix; properties not in the
        /// map are skipped, and the values are also written into ExecutingQuery for logging.
        /// </summary>
        public static void AddPropertiesAsParams(LocalDBServiceHelper SVCHelper, SqliteCommand c, Dictionary<string, string> BTMap)
        {
            try
            {
                while (SVCHelper.RequestTokenHasNext())
                {
                    // The map's keys are request field names and its values are SQL parameter
                    // names, as built from the bt and param columns by GetControlBTMaps.
                    if (BTMap.ContainsKey(SVCHelper.GetRequestNextTokenKey()))
                    {
                        string aggParam = "@" + BTMap[SVCHelper.GetRequestNextTokenKey()];
                        var aggValue = SVCHelper.GetRequestNextTokenValue(SVCHelper.GetRequestNextTokenKey());
                        // The real value is bound as a parameter; the quoted text below only
                        // affects the logging copy in ExecutingQuery.
                        c.Parameters.AddWithValue(aggParam, aggValue);
                        try
                        {
                            if (aggValue != null)
                            {
                                if (aggValue.GetType() == typeof(string))
                                {
                                    // Strings and other values are both shown in quotes in the log
                                    // text, and a null value is shown as 'NULL'.
                                    ExecutingQuery = CustomReplace(ExecutingQuery, aggParam, "'" + aggValue.ToString() + "'", false, false);
                                }
                                else
                                {
                                    ExecutingQuery = CustomReplace(ExecutingQuery, aggParam, "'" + aggValue.ToString() + "'", false, false);
                                }
                            }
                            else
                            {
                                ExecutingQuery = CustomReplace(ExecutingQuery, aggParam, "'" + "NULL" + "'", false, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while building the log text is only a warning and does not
                            // stop binding.
                            AppManager.Timber.Log(LogSeverity.WARN, "[LDSE.AddPropertiesAsParams] : " + ex.Message);
                        }
                    }
                }
                AppManager.Timber.Log(LogSeverity.INFO, "[LDSE.AddPropertiesAsParams]ExecutingQuery=" + ExecutingQuery);
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.AddPropertiesAsParams]Exception " + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Binds every entry of the dictionary as a parameter named @ followed by its key, with no
        /// renaming, and writes its value into ExecutingQuery for logging.
        /// </summary>
        public static void AddDictionaryAsParams(Dictionary<string, object> AdditionalInputs, SqliteCommand c, Dictionary<string, string> BTMap)
        {
            try
            {
                foreach (var AdditionalInput in AdditionalInputs)
                {
                    string aggParam = "@" + AdditionalInput.Key;
                    var aggValue = AdditionalInput.Value;
                    c.Parameters.AddWithValue(aggParam, aggValue);

                    try
                    {
                        if (aggValue != null)
                        {
                            if (aggValue.GetType() == typeof(string))
                            {
                                ExecutingQuery = CustomReplace(ExecutingQuery, aggParam, "'" + aggValue.ToString() + "'", false, false);
                            }
                            else
                            {
                                ExecutingQuery = CustomReplace(ExecutingQuery, aggParam, "'" + aggValue.ToString() + "'", false, false);
                            }
                        }
                        else
                        {
                            ExecutingQuery = CustomReplace(ExecutingQuery, aggParam, "'" + "NULL" + "'", false, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log-text failures are logged without stopping the remaining entries.
                        AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.AddDictionaryAsParams] Exception ", ex);
                    }
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.AddDictionaryAsParams] Exception ", e);
                throw e;
            }
        }

        /// <summary>
        /// Reads the field mappings for one query of a task and fills the two maps the caller
        /// passes in, so a caller can reuse or inspect them afterwards.
        /// </summary>
        public static async Task GetControlBTMaps(
            SqliteConnection Connection
            , string TaskName
            , int QueryNo
            , Dictionary<string, string> InBTMap
            , Dictionary<string, string> OutBTMap
            )
        {
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "SELECT param, bt, flow FROM task_bt_mapping NOLOCK WHERE task_name = @task_name AND query_no = @query_no";
                    command.Parameters.AddWithValue("@task_name", TaskName);
                    command.Parameters.AddWithValue("@query_no", QueryNo);

                    using (SqliteDataReader dataReader = await command.ExecuteReaderAsync() as SqliteDataReader)
                    {
                        int count = dataReader.FieldCount;

                        do
                        {
                            while (dataReader.Read())
                            {
                                // The flow column decides direction: 0 is input only, 1 is output
                                // only, 2 is both.
                                int iFlw = dataReader.GetInt16(2);
                                if (iFlw == 0 || iFlw == 2)
                                {
                                    // Input map: request field name (bt) to SQL parameter name
                                    // (param), e.g. CustomerId to customer_id.
                                    InBTMap[dataReader.GetValue(1).ToString()] = dataReader.GetValue(0).ToString();
                                }

                                if (iFlw == 1 || iFlw == 2)
                                {
                                    // Output map: result column name (param) to response field
                                    // name (bt), the reverse direction of the input map.
                                    OutBTMap[dataReader.GetValue(0).ToString()] = dataReader.GetValue(1).ToString();
                                }
                            }
                        } while (dataReader.HasRows);
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.GetControlBTMaps] Exception ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds the same fixed set of context parameters to a command: tenant, organisation unit,
        /// role, language, user and app version when a user context exists, and service, task,
        /// screen, activity and component names when metadata is given.
        /// </summary>
        public static void BindContext(SqliteCommand c, Metadata TaskMetadata = null)
        {
            try
            {
                // The null-conditional call means a missing app manager or user context simply
                // skips the user-context parameters rather than failing.
                var current_Context = AppManager.GetAppManager()?.GetUserContext();
                if (current_Context != null)
                {
                    // These names carry no @ prefix, unlike those built in AddPropertiesAsParams
                    // and AddDictionaryAsParams.
                    c.Parameters.AddWithValue("ctxt_tenant", AppManager.r_tid);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "ctxt_tenant", "'" + AppManager.r_tid + "'", false, false);
                    c.Parameters.AddWithValue("ctxt_ou", current_Context.Ouinstance);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "ctxt_ou", "'" + current_Context.Ouinstance.ToString() + "'", false, false);
                    c.Parameters.AddWithValue("ctxt_role", current_Context.Role);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "ctxt_role", "'" + current_Context.Role + "'", false, false);
                    c.Parameters.AddWithValue("ctxt_lang", current_Context.Language);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "ctxt_lang", "'" + current_Context.Language.ToString() + "'", false, false);
                    c.Parameters.AddWithValue("ctxt_userid", current_Context.User);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "ctxt_userid", "'" + current_Context.User + "'", false, false);
                    c.Parameters.AddWithValue("appctxt_version", AppManager.appctxt_version);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "appctxt_version", "'" + AppManager.appctxt_version + "'", false, false);

                }

                // Task metadata is optional; without it none of the uictxt parameters are bound.
                if (TaskMetadata != null)
                {
                    c.Parameters.AddWithValue("uictxt_svc", TaskMetadata.Service);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "uictxt_svc", "'" + TaskMetadata.Service + "'", false, false);
                    c.Parameters.AddWithValue("uictxt_taskname", TaskMetadata.Task);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "uictxt_taskname", "'" + TaskMetadata.Task + "'", false, false);
                    c.Parameters.AddWithValue("uictxt_ilbo", TaskMetadata.Ilbo);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "uictxt_ilbo", "'" + TaskMetadata.Ilbo + "'", false, false);
                    c.Parameters.AddWithValue("uictxt_act", TaskMetadata.Activity);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "uictxt_act", "'" + TaskMetadata.Activity + "'", false, false);
                    c.Parameters.AddWithValue("uictxt_cmp", TaskMetadata.Component);
                    ExecutingQuery = CustomReplace(ExecutingQuery, "uictxt_cmp", "'" + TaskMetadata.Component + "'", false, false);
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LDSE.BindContext] Exception ", e);
                throw e;
            }
        }

        /// <summary>
        /// Replaces every occurrence of toFind in srcText, case-insensitively unless matchCase is
        /// set, or only the first occurrence when replaceOnce is set. It is used only to build the
        /// logging copy of a query.
        /// </summary>
        private static string CustomReplace(string srcText, string toFind, string toReplace, bool matchCase, bool replaceOnce)
        {
            try
            {
                Task.Run(() =>
                {
                    // Values of 1024 characters or more are shown only by their length, so a
                    // 2000-character value appears as [2000] in the log text.
                    toReplace = toReplace.Length < 1024 ? toReplace : $"[{toReplace.Length.ToString()}]";
                    StringComparison comparisonType = StringComparison.OrdinalIgnoreCase;
                    if (matchCase) comparisonType = StringComparison.Ordinal;

                    int pos;
                    // Each pass searches from the start of the text again, removing the found text
                    // and inserting the replacement at the same position.
                    while ((pos = srcText.IndexOf(toFind, comparisonType)) > -1)
                    {
                        srcText = srcText.Remove(pos, toFind.Length);
                        srcText = srcText.Insert(pos, toReplace);
                        if (replaceOnce) break;
                    }
                });
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalDBServiceExecutor.CustomReplace] Exception=", e);
            }
            return srcText;
        }

        /// <summary>
        /// Reads the query list for a task on the given connection and appends one entry per row to
        /// the list passed in; the same list object is returned, so entries already in it are kept.
        /// </summary>
        public static List<QueryMetadata> GetQueryMetaData(SqliteConnection Sqlite_Con, List<QueryMetadata> QueryMetadata, string TaskName)
        {
            try
            {
                var connection = Sqlite_Con;
                // The read runs in its own transaction on the caller's connection, committed after
                // the reader is closed and rolled back if anything fails.
                SqliteTransaction CurrentTransaction = connection.BeginTransaction();
                try
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT query_no, query_type, instance, query_string, control FROM task_query_meta NOLOCK WHERE task_name = @task_name";
                        command.Parameters.AddWithValue("@task_name", TaskName);

                        var dataReader = command.ExecuteReader();
                        int count = dataReader.FieldCount;

                        do
                        {
                            while (dataReader.Read())
                            {
                                var CQueryObj = new QueryMetadata();
                                CQueryObj.TaskName = TaskName;
                                // NULL columns become 0 or null, the same rules as the other
                                // metadata reads in this class.
                                CQueryObj.QueryNo = dataReader.IsDBNull(0) ? 0 : dataReader.GetInt32(0);
                                CQueryObj.QueryType = dataReader.IsDBNull(1) ? null : dataReader.GetString(1);
                                CQueryObj.Instance = dataReader.IsDBNull(2) ? null : dataReader.GetString(2);
                                CQueryObj.QueryString = dataReader.IsDBNull(3) ? null : dataReader.GetString(3);
                                CQueryObj.Control = dataReader.IsDBNull(4) ? null : dataReader.GetString(4);

                                QueryMetadata.Add(CQueryObj);
                            }
                        } while (dataReader.HasRows);
                        dataReader.Close();
                        dataReader = null;
                    }
                    CurrentTransaction.Commit();
                }
                catch (Exception ex)
                {
                    CurrentTransaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception e)
            {
                AppManager.Timber.Log(LogSeverity.ERROR, "[LocalDBServiceExecutor.GetQueryMetaData] Exception=", e);
                throw e;
            }
            // Returns the caller's list with the new entries added after any existing ones.
            return QueryMetadata;
        }

        #endregion
    }
}
