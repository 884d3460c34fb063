// Stand-in for Mono.Data.Sqlite: the members the project calls, handed on to Microsoft.Data.Sqlite,
// so that a database written through it is a real SQLite file.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    /// <summary>
    /// Only six SQLite result codes have names here, while Mono.Data.Sqlite's enum names them all,
    /// so any other code arrives as an unnamed number.
    /// </summary>
    public enum SQLiteErrorCode
    {
        Ok = 0,
        Error = 1,
        Busy = 5,
        Locked = 6,
        ReadOnly = 8,
        Constraint = 19,
    }

    public class SqliteException : DbException
    {
        public SqliteException(Ms.SqliteException inner) : base(inner.Message, inner)
        {
            ErrorCode = (SQLiteErrorCode)inner.SqliteErrorCode;
        }

        public new SQLiteErrorCode ErrorCode { get; }

        internal static Exception Wrap(Exception ex)
        {
            return ex is Ms.SqliteException sq ? new SqliteException(sq) : ex;
        }
    }

    public class SqliteConnection : DbConnection
    {
        internal readonly Ms.SqliteConnection Inner;
        // Mono.Data.Sqlite runs a command inside the connection's open transaction without the
        // caller setting Command.Transaction; Microsoft.Data.Sqlite requires it, so it is kept here.
        internal SqliteTransaction Current;

        public SqliteConnection() : this("")
        {
        }

        public SqliteConnection(string connectionString)
        {
            // The string goes to Microsoft.Data.Sqlite as it stands, so only its keywords are
            // accepted; Mono.Data.Sqlite forms such as URI=file: or Version= are not translated.
            Inner = new Ms.SqliteConnection(connectionString);
        }

        public static void CreateFile(string databaseFileName)
        {
            File.WriteAllBytes(databaseFileName, new byte[0]);
        }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();

        public override void Open()
        {
            try { Inner.Open(); }
            catch (Exception ex) { throw SqliteException.Wrap(ex); }
        }

        public new SqliteTransaction BeginTransaction() => (SqliteTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        public new SqliteCommand CreateCommand() => new SqliteCommand(null, this);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            Current = new SqliteTransaction(this, Inner.BeginTransaction(isolationLevel));
            return Current;
        }

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SqliteTransaction : DbTransaction
    {
        readonly SqliteConnection connection;
        internal readonly Ms.SqliteTransaction Inner;

        internal SqliteTransaction(SqliteConnection connection, Ms.SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => connection;
        public override void Commit() { Inner.Commit(); Done(); }
        public override void Rollback() { Inner.Rollback(); Done(); }

        void Done()
        {
            if (connection.Current == this)
                connection.Current = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SqliteCommand : DbCommand
    {
        readonly Ms.SqliteCommand inner = new Ms.SqliteCommand();
        SqliteConnection connection;
        SqliteTransaction transaction;

        public SqliteCommand()
        {
        }

        public SqliteCommand(string commandText) : this(commandText, null)
        {
        }

        public SqliteCommand(string commandText, SqliteConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        /// <summary>
        /// This returns Microsoft.Data.Sqlite's parameter collection and parameter objects, not
        /// Mono.Data.Sqlite's SqliteParameterCollection and SqliteParameter types.
        /// </summary>
        public new Ms.SqliteParameterCollection Parameters => inner.Parameters;
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        public new SqliteConnection Connection
        {
            get => connection;
            set { connection = value; inner.Connection = value?.Inner; }
        }

        protected override DbConnection DbConnection
        {
            get => Connection;
            set => Connection = (SqliteConnection)value;
        }

        public new SqliteTransaction Transaction
        {
            get => transaction;
            set { transaction = value; inner.Transaction = value?.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get => Transaction;
            set => Transaction = (SqliteTransaction)value;
        }

        public override void Cancel() => inner.Cancel();
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();
        public override void Prepare() => inner.Prepare();

        /// <summary>
        /// Mono.Data.Sqlite behaviour kept for the callers: the connection's open transaction is
        /// used, a null value binds as NULL, and a name added twice binds its last value.
        /// </summary>
        void BeforeExecute()
        {
            if (transaction == null && connection?.Current != null)
                inner.Transaction = connection.Current.Inner;
            var seen = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = inner.Parameters.Count - 1; i >= 0; i--)
            {
                var p = inner.Parameters[i];
                if (!seen.Add(p.ParameterName.TrimStart('@', '$', ':')))
                {
                    inner.Parameters.RemoveAt(i);
                    continue;
                }
                if (p.Value == null)
                    p.Value = DBNull.Value;
            }
        }

        public override int ExecuteNonQuery()
        {
            BeforeExecute();
            try { return inner.ExecuteNonQuery(); }
            catch (Exception ex) { throw SqliteException.Wrap(ex); }
        }

        public override object ExecuteScalar()
        {
            BeforeExecute();
            try { return inner.ExecuteScalar(); }
            catch (Exception ex) { throw SqliteException.Wrap(ex); }
        }

        public new SqliteDataReader ExecuteReader() => (SqliteDataReader)ExecuteDbDataReader(CommandBehavior.Default);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            BeforeExecute();
            try { return new SqliteDataReader(inner.ExecuteReader(behavior)); }
            catch (Exception ex) { throw SqliteException.Wrap(ex); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SqliteDataReader : DbDataReader
    {
        readonly Ms.SqliteDataReader inner;

        internal SqliteDataReader(Ms.SqliteDataReader inner)
        {
            this.inner = inner;
        }

        /// <summary>
        /// Values come back as Microsoft.Data.Sqlite gives them, by storage class (long, double,
        /// string, byte[] or DBNull), whereas Mono.Data.Sqlite also goes by the declared column
        /// type, so a DATETIME or BOOLEAN column can yield a different type here.
        /// </summary>
        public override object this[int ordinal] => inner[ordinal];
        public override object this[string name] => inner[name];
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        // As in Mono.Data.Sqlite, HasRows turns false once Read has passed the last row (the
        // callers loop "do { while (Read()) ... } while (HasRows)").
        bool finished;
        public override bool HasRows => !finished && inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;

        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override System.Collections.IEnumerator GetEnumerator() => inner.GetEnumerator();
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
        public override object GetValue(int ordinal) => inner.GetValue(ordinal);
        public override int GetValues(object[] values) => inner.GetValues(values);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override DataTable GetSchemaTable() => inner.GetSchemaTable();
        public override bool NextResult() => inner.NextResult();
        public override bool Read()
        {
            bool row = inner.Read();
            if (!row)
                finished = true;
            return row;
        }
        public override void Close() => inner.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
