using Mono.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace lordaLix.RT.Library
{
    /// <summary>
    /// Runs view-model tasks against the System database (AppManager.SystemDBConnection), the
    /// counterpart of LocalDBServiceExecutor's VM path, whose component databases use the same
    /// FectchObjectFromDb / UpdateObjectToDb. A task is the list of task_query_meta rows under its
    /// name, run in query_no order inside one transaction; any failing query rolls the whole task
    /// back and the failure reaches the caller.
    ///
    /// Parameters of every query: each property of the view model as "@" + its name (lists and
    /// objects as their JSON text, which a select reads back into such a property), the
    /// context (ctxt_tenant, ctxt_ou, ctxt_role, ctxt_lang, ctxt_userid, appctxt_version when a
    /// user context exists; uictxt_taskname and the other uictxt_* names, see
    /// LocalDBServiceExecutor.BindContext) and each additional input as "@" + its key; a later
    /// source replaces an earlier one of the same name.
    ///
    /// Query types: "S" selects into the view model, anything else writes from it.
    ///  - instance "single": a select copies the columns of its rows (the last row wins) into
    ///    the view model's properties of the same name (any letter case), or through
    ///    VMBase.SetValue when no such property exists; a write runs once.
    ///  - instance "multi" with control = a collection property of the view model: a select
    ///    first binds the collection's first item as well (a filter row, if the caller put one),
    ///    empties the collection, and adds one child per row through VMBase.CreateInstance(control);
    ///    a write runs once per item of the collection, with that item's properties bound.
    /// </summary>
    public class LocalDBHelper
    {
        /// <summary>
        /// One System-database task at a time, so that no two transactions overlap on the
        /// shared connection.
        /// </summary>
        private static readonly SemaphoreSlim SystemDBGate = new SemaphoreSlim(1, 1);

        #region ExecuteOnDBAsync

        /// <summary>
        /// Runs the task on the System database and completes with an empty string.
        /// </summary>
        public static async Task<string> ExecuteOnDBAsync(VMBase Object_VM, string Task, Dictionary<string, object> AdditionalInputs = null)
        {
            try
            {
                var Model = new Models.DBQueueModel(Object_VM, Task, null, AdditionalInputs, true);
                await GetQueryListAsync(Model);
                return await Model.WaitHandler().Task;
            }
            catch (Exception e)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[LocalDBHelper.ExecuteOnDBAsync] Task " + Task + " Exception ", e);
                throw e;
            }
        }

        /// <summary>
        /// Runs the model's task (TaskName, ExecutionObject, additional inputs) on the System
        /// database in one transaction and completes the model; a failure is rolled back, reported
        /// through TaskFailed and rethrown.
        /// </summary>
        public static async Task GetQueryListAsync(Models.DBQueueModel model)
        {
            SqliteConnection Connection = AppManager.SystemDBConnection;
            if (Connection == null)
            {
                var e = new Exception("No System Database found!");
                model.TaskFailed(e);
                throw e;
            }
            if (model.ExecutionObject() == null)
            {
                var e = new Exception("Object_VM can't be null");
                model.TaskFailed(e);
                throw e;
            }

            await SystemDBGate.WaitAsync();
            try
            {
                SqliteTransaction CurrentTransaction = Connection.BeginTransaction();
                try
                {
                    var QueryList = await GetQueryMetaData(Connection, new List<QueryMetadata>(), model.TaskName);
                    if (QueryList.Count == 0)
                    {
                        AppManager.Timber?.Log(LogSeverity.INFO, $"[LocalDBHelper.GetQueryListAsync] Either Task/Query Not Available Or Check For Additional Space In TaskName For '{model.TaskName}'");
                    }
                    foreach (var CQuery in QueryList)
                    {
                        LocalDBServiceExecutor.ExecutingQuery = CQuery.QueryString;
                        if (CQuery.QueryType.Equals("S", StringComparison.OrdinalIgnoreCase))
                        {
                            await FectchObjectFromDb(Connection, model.ExecutionObject(), CQuery, model.GetAdditionalInputs());
                        }
                        else
                        {
                            await UpdateObjectToDb(Connection, model.ExecutionObject(), CQuery, model.GetAdditionalInputs());
                        }
                    }
                    CurrentTransaction.Commit();
                    model.TaskCompleted("");
                }
                catch (Exception ex)
                {
                    CurrentTransaction.Rollback();
                    AppManager.Timber?.Log(LogSeverity.ERROR, "[LocalDBHelper.GetQueryListAsync] Task " + model.TaskName + " rolled back ", ex);
                    model.TaskFailed(ex);
                    throw ex;
                }
            }
            finally
            {
                SystemDBGate.Release();
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Appends the task's task_query_meta rows, in query_no order, to the list and returns it.
        /// </summary>
        public static async Task<List<QueryMetadata>> GetQueryMetaData(SqliteConnection Sqlite_Con, List<QueryMetadata> QueryMetadata, string TaskName)
        {
            try
            {
                using (var command = Sqlite_Con.CreateCommand())
                {
                    command.CommandText = "SELECT query_no, query_type, instance, query_string, control FROM task_query_meta WHERE task_name = @task_name ORDER BY query_no";
                    command.Parameters.AddWithValue("@task_name", TaskName);
                    using (var dataReader = await command.ExecuteReaderAsync())
                    {
                        while (await dataReader.ReadAsync())
                        {
                            var CQueryObj = new QueryMetadata();
                            CQueryObj.TaskName = TaskName;
                            CQueryObj.QueryNo = dataReader.IsDBNull(0) ? 0 : dataReader.GetInt32(0);
                            CQueryObj.QueryType = dataReader.IsDBNull(1) ? null : dataReader.GetString(1);
                            CQueryObj.Instance = dataReader.IsDBNull(2) ? null : dataReader.GetString(2);
                            CQueryObj.QueryString = dataReader.IsDBNull(3) ? null : dataReader.GetString(3);
                            CQueryObj.Control = dataReader.IsDBNull(4) ? null : dataReader.GetString(4);
                            QueryMetadata.Add(CQueryObj);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[LocalDBHelper.GetQueryMetaData] Exception=", e);
                throw e;
            }
            return QueryMetadata;
        }

        /// <summary>
        /// Runs one select and moves its rows into the view model (see the class notes).
        /// </summary>
        public static async Task FectchObjectFromDb(SqliteConnection Connection, VMBase Object_VM, QueryMetadata currentQuery, Dictionary<string, object> AdditionalInputs)
        {
            try
            {
                bool isMulti = "multi".Equals(currentQuery.Instance, StringComparison.OrdinalIgnoreCase);
                IList collection = isMulti ? GetCollection(Object_VM, currentQuery.Control) : null;
                if (isMulti && collection == null)
                {
                    throw new Exception("No collection '" + currentQuery.Control + "' in " + Object_VM.GetType().Name + " for task " + currentQuery.TaskName);
                }

                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = currentQuery.QueryString;
                    AddObjectAsParams(Object_VM, command);
                    if (isMulti && collection.Count > 0 && collection[0] is VMBase)
                    {
                        AddObjectAsParams((VMBase)collection[0], command);
                    }
                    BindCommonParams(command, currentQuery, AdditionalInputs);

                    using (var dataReader = await command.ExecuteReaderAsync())
                    {
                        if (isMulti)
                        {
                            collection.Clear();
                        }
                        while (await dataReader.ReadAsync())
                        {
                            VMBase Target = isMulti ? CreateChild(Object_VM, currentQuery.Control, collection) : Object_VM;
                            for (int i = 0; i < dataReader.FieldCount; i++)
                            {
                                SetValue(Target, dataReader.GetName(i), dataReader.IsDBNull(i) ? null : dataReader.GetValue(i));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[LocalDBHelper.FectchObjectFromDb] Task " + currentQuery.TaskName + " Query " + currentQuery.QueryNo + " Exception ", e);
                throw e;
            }
        }

        /// <summary>
        /// Runs one write with the view model's values (once, or once per item of the control
        /// collection for "multi").
        /// </summary>
        public static async Task UpdateObjectToDb(SqliteConnection Connection, VMBase Object_VM, QueryMetadata currentQuery, Dictionary<string, object> AdditionalInputs)
        {
            try
            {
                if ("multi".Equals(currentQuery.Instance, StringComparison.OrdinalIgnoreCase))
                {
                    IList collection = GetCollection(Object_VM, currentQuery.Control);
                    if (collection == null)
                    {
                        throw new Exception("No collection '" + currentQuery.Control + "' in " + Object_VM.GetType().Name + " for task " + currentQuery.TaskName);
                    }
                    foreach (object item in collection.Cast<object>().ToList())
                    {
                        using (var command = Connection.CreateCommand())
                        {
                            command.CommandText = currentQuery.QueryString;
                            AddObjectAsParams(Object_VM, command);
                            AddObjectAsParams(item, command);
                            BindCommonParams(command, currentQuery, AdditionalInputs);
                            int RowCount = await command.ExecuteNonQueryAsync();
                            AppManager.Timber?.Log(LogSeverity.DEBUG, "[LocalDBHelper.UpdateObjectToDb] Multi RowCount: " + RowCount);
                        }
                    }
                }
                else
                {
                    using (var command = Connection.CreateCommand())
                    {
                        command.CommandText = currentQuery.QueryString;
                        AddObjectAsParams(Object_VM, command);
                        BindCommonParams(command, currentQuery, AdditionalInputs);
                        int RowCount = await command.ExecuteNonQueryAsync();
                        AppManager.Timber?.Log(LogSeverity.DEBUG, "[LocalDBHelper.UpdateObjectToDb] Single RowCount: " + RowCount);
                    }
                }
            }
            catch (Exception e)
            {
                AppManager.Timber?.Log(LogSeverity.ERROR, "[LocalDBHelper.UpdateObjectToDb] Task " + currentQuery.TaskName + " Query " + currentQuery.QueryNo + " Exception ", e);
                throw e;
            }
        }

        #endregion

        #region View model values

        /// <summary>
        /// The value of the view model's property (exact name first, then any letter case);
        /// null when there is none.
        /// </summary>
        public static object GetValue(VMBase Object_VM, string PropertyName)
        {
            PropertyInfo Property = FindProperty(Object_VM, PropertyName);
            return Property != null && Property.CanRead ? Property.GetValue(Object_VM) : null;
        }

        private static PropertyInfo FindProperty(object Object_VM, string Name)
        {
            if (Object_VM == null || string.IsNullOrEmpty(Name))
            {
                return null;
            }
            Type VMType = Object_VM.GetType();
            return VMType.GetProperty(Name, BindingFlags.Public | BindingFlags.Instance)
                ?? VMType.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name.Equals(Name, StringComparison.OrdinalIgnoreCase) && p.GetIndexParameters().Length == 0);
        }

        private static IList GetCollection(VMBase Object_VM, string Control)
        {
            PropertyInfo Property = FindProperty(Object_VM, Control);
            if (Property == null || !typeof(IList).IsAssignableFrom(Property.PropertyType))
            {
                return null;
            }
            IList collection = Property.GetValue(Object_VM) as IList;
            if (collection == null && Property.CanWrite)
            {
                collection = (IList)Activator.CreateInstance(Property.PropertyType);
                Property.SetValue(Object_VM, collection);
            }
            return collection;
        }

        /// <summary>
        /// A new child of the control collection: the view model's CreateInstance, or else a new
        /// item of the collection's element type added to it.
        /// </summary>
        private static VMBase CreateChild(VMBase Object_VM, string Control, IList collection)
        {
            VMBase child = Object_VM.CreateInstance(Control);
            if (child == null)
            {
                Type ItemType = collection.GetType().GetGenericArguments().FirstOrDefault();
                if (ItemType == null || !typeof(VMBase).IsAssignableFrom(ItemType))
                {
                    throw new Exception(Object_VM.GetType().Name + " creates no item for '" + Control + "'");
                }
                child = (VMBase)Activator.CreateInstance(ItemType);
                collection.Add(child);
            }
            return child;
        }

        /// <summary>
        /// Copies a column value into the property of the same name, converted to its type; a
        /// column without a writable property goes to VMBase.SetValue.
        /// </summary>
        private static void SetValue(VMBase Target, string Column, object Value)
        {
            PropertyInfo Property = FindProperty(Target, Column);
            if (Property == null || !Property.CanWrite)
            {
                Target.SetValue(Column, Value);
                return;
            }
            Type PropertyType = Property.PropertyType;
            Type BaseType = Nullable.GetUnderlyingType(PropertyType) ?? PropertyType;
            if (Value == null)
            {
                if (!PropertyType.IsValueType || Nullable.GetUnderlyingType(PropertyType) != null)
                {
                    Property.SetValue(Target, null);
                }
                return;
            }
            object Converted;
            if (BaseType.IsInstanceOfType(Value))
            {
                Converted = Value;
            }
            else if (BaseType == typeof(string))
            {
                Converted = Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (BaseType == typeof(bool))
            {
                string Text = Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
                Converted = Text == "1" || Text.Equals("true", StringComparison.OrdinalIgnoreCase) || Text.Equals("y", StringComparison.OrdinalIgnoreCase);
            }
            else if (BaseType == typeof(Guid))
            {
                Converted = Guid.Parse(Value.ToString());
            }
            else if (BaseType.IsEnum)
            {
                Converted = Value is string ? Enum.Parse(BaseType, (string)Value, true) : Enum.ToObject(BaseType, Convert.ToInt64(Value));
            }
            else if (typeof(IConvertible).IsAssignableFrom(BaseType))
            {
                Converted = Convert.ChangeType(Value, BaseType, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (Value is string)
            {
                // Structured properties (lists, objects) are stored as JSON text.
                Converted = JsonConvert.DeserializeObject((string)Value, PropertyType);
            }
            else
            {
                Target.SetValue(Column, Value);
                return;
            }
            Property.SetValue(Target, Converted);
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Binds each public property of the object as "@" + its name (structured values as JSON).
        /// </summary>
        private static void AddObjectAsParams(object Source, SqliteCommand c)
        {
            if (Source == null)
            {
                return;
            }
            foreach (PropertyInfo Property in Source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!Property.CanRead || Property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object Value;
                try
                {
                    Value = Property.GetValue(Source);
                }
                catch (Exception ex)
                {
                    // A property whose getter fails (for example one that reads an unset
                    // AppManager value) is left unbound.
                    AppManager.Timber?.Log(LogSeverity.WARN, "[LocalDBHelper.AddObjectAsParams] " + Property.Name + ": " + (ex.InnerException ?? ex).Message);
                    continue;
                }
                if (Value != null && !IsSimple(Property.PropertyType))
                {
                    try
                    {
                        // Structured values (lists, objects) are bound as their JSON text.
                        Value = JsonConvert.SerializeObject(Value);
                    }
                    catch (Exception ex)
                    {
                        AppManager.Timber?.Log(LogSeverity.WARN, "[LocalDBHelper.AddObjectAsParams] " + Property.Name + ": " + ex.Message);
                        continue;
                    }
                }
                c.Parameters.AddWithValue("@" + Property.Name, ToDbValue(Value));
            }
        }

        /// <summary>
        /// Binds the context values and the additional inputs.
        /// </summary>
        private static void BindCommonParams(SqliteCommand c, QueryMetadata currentQuery, Dictionary<string, object> AdditionalInputs)
        {
            LocalDBServiceExecutor.BindContext(c, new Metadata { Task = currentQuery.TaskName });
            if (AdditionalInputs != null)
            {
                foreach (var AdditionalInput in AdditionalInputs)
                {
                    c.Parameters.AddWithValue("@" + AdditionalInput.Key, ToDbValue(AdditionalInput.Value));
                }
            }
        }

        private static bool IsSimple(Type type)
        {
            Type BaseType = Nullable.GetUnderlyingType(type) ?? type;
            return BaseType.IsPrimitive || BaseType.IsEnum || BaseType == typeof(string) || BaseType == typeof(decimal)
                || BaseType == typeof(DateTime) || BaseType == typeof(Guid);
        }

        private static object ToDbValue(object Value)
        {
            if (Value == null)
            {
                return DBNull.Value;
            }
            if (Value is Enum)
            {
                return Convert.ToInt64(Value);
            }
            if (Value is Guid)
            {
                return Value.ToString();
            }
            return Value;
        }

        #endregion
    }
}
