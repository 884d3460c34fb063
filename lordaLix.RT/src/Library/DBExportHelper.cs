/*
 * Dumps the tables of a SQLite database into one CSV file, but only when the database file is
 * larger than the configured maximum size. Dapper lists the tables from sqlite_master and reads
 * each one as dynamic rows. The column names of the first row become the header, and each field
 * passes through EscapeCsvValue. Failures are logged and rethrown, while a database under the
 * limit is reported to the user and yields false.
 */
using Dapper;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace lordaLix.RT.Library
{
    public class DBExportHelper
    {
        public static bool ExportDBToCSV(string DBPath, string CSVPath)
        {
            try
            {

                // Bytes are converted to MiB before the comparison: a 5,242,880-byte file gives
                // 5.0 and is exported only if AppDB_Max_Size is below 5. A missing database file
                // throws here and reaches the catch.
                if ((new System.IO.FileInfo(DBPath).Length / 1024.0 / 1024.0) > AppManager.AppDB_Max_Size)
                {

                    using (var conn = new SqliteConnection("Data Source=" + DBPath))
                    {
                        conn.Open();
                        var tables = conn.Query<string>(
                            "SELECT name FROM sqlite_master WHERE type='table'").ToList();

                        // StreamWriter opened with a path overwrites any existing CSV file.
                        using (var writer = new StreamWriter(CSVPath))
                        {
                            foreach (var table in tables)
                            {
                                if (!table.StartsWith("task"))
                                {
                                    // Double quotes inside the table name are doubled so the
                                    // quoted identifier stays valid.
                                    var query = "SELECT * FROM \"" + table.Replace("\"", "\"\"") + "\"";
                                    var rows = conn.Query(query);
                                    // Dapper buffers rows by default, so counting, taking the
                                    // first row and iterating again all read the same list. An
                                    // empty table yields only its name line and the blank line.
                                    int count = rows.Count();

                                    writer.WriteLine(table);
                                    if (count > 0)
                                    {
                                        var headers = ((IDictionary<string, object>)rows.First()).Keys.ToList();
                                        writer.WriteLine(string.Join(",", headers));
                                        foreach (var row in rows)
                                        {
                                            var values = headers.Select(col =>
                                            {
                                                var value = ((IDictionary<string, object>)row)[col];
                                                // A database NULL becomes an empty field; other
                                                // values are formatted by Convert.ToString with the
                                                // current culture.
                                                if (value == null)
                                                    return string.Empty;
                                                else
                                                    return EscapeCsvValue(Convert.ToString(value));
                                            });
                                            writer.WriteLine(string.Join(",", values));
                                        }
                                    }
                                    writer.WriteLine(); // space between tables
                                }
                            }
                        }

                        return true;
                    }
                }
                else
                {
                    AppManager.Timber.LogStringWithSnackBar("DB is not exported");
                    return false;
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber.Log(LogSeverity.DEBUG, "[ExportDBToCSV] Exception : ", ex);
                throw ex;
            }

        }

        /// <summary>
        /// Quoting is triggered by a comma, a double quote or a line break; other values are
        /// written unchanged.
        /// </summary>
        private static string EscapeCsvValue(string value)
        {
            // Example: a"b,c becomes "a""b,c", while abc is returned as it is.
            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
            {
                // Enclose value in double quotes, and escape existing quotes by doubling them
                return $"\"{value.Replace("\"", "\"\"")}\"";
            }
            else
            {
                return value;
            }
        }
    }
}
