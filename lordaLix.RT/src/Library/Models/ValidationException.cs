using System;
using System.Threading.Tasks;
using Mono.Data.Sqlite;

namespace lordaLix.RT.Library.Models
{
    /// <summary>
    /// A message code returned by a task's query. FetchDetails looks the code's text up in the
    /// component database (task_message_meta: task_name, error_code, error_description); the text
    /// becomes the exception message, or the code itself when no text is found.
    /// </summary>
    public abstract class MessageCodeException : Exception
    {
        public string ErrorCode { get; private set; }
        public string ErrorDescription { get; protected set; }

        protected MessageCodeException(string ErrorCode)
        {
            this.ErrorCode = ErrorCode;
        }

        public override string Message
        {
            get { return string.IsNullOrEmpty(ErrorDescription) ? ErrorCode : ErrorDescription; }
        }

        public async Task FetchDetails(SqliteConnection Connection, string RequestJson, Metadata TaskMetadata)
        {
            ErrorDescription = await MessageLookup.Find(Connection, TaskMetadata?.Task, ErrorCode);
        }
    }

    /// <summary>
    /// A task stopped by a validation query ("VM") that returned an error_id.
    /// </summary>
    public class ValidationException : MessageCodeException
    {
        public ValidationException(string ErrorCode) : base(ErrorCode)
        {
        }
    }

    /// <summary>
    /// A success message code returned by an "SM" query; it is never thrown, only used to look
    /// up ErrorDescription for the reply's "informations".
    /// </summary>
    public class SuccessException : MessageCodeException
    {
        public SuccessException(string ErrorCode) : base(ErrorCode)
        {
        }
    }

    internal static class MessageLookup
    {
        /// <summary>
        /// The text of a message code for a task (or for any task when the row's task_name is
        /// empty); the code itself when the table or the row is missing.
        /// </summary>
        internal static async Task<string> Find(SqliteConnection Connection, string TaskName, string Code)
        {
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "SELECT error_description FROM task_message_meta WHERE error_code = @error_code AND (task_name = @task_name OR task_name IS NULL OR task_name = '') ORDER BY task_name DESC LIMIT 1";
                    command.Parameters.AddWithValue("@error_code", Code);
                    command.Parameters.AddWithValue("@task_name", TaskName ?? "");
                    object text = await command.ExecuteScalarAsync();
                    if (text != null && text != DBNull.Value && !string.IsNullOrEmpty(text.ToString()))
                    {
                        return text.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.Log(LogSeverity.WARN, "[MessageLookup.Find] " + ex.Message);
            }
            return Code;
        }
    }
}
