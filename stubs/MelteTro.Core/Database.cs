/*
 * Stand-in for the main intranet site's core (MelteTro.Core): database access, the system log and
 * the page error log. Database runs the core's stored procedures through System.Data.SqlClient on
 * the connection string named MelteTro (connectionStrings, or the appSetting of the same name).
 * Log files go to the folder in appSetting MelteTro.LogFolder, by default .run/logs under the
 * application's base folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace MelteTro.Core
{
    public class Database : IDisposable
    {
        public enum DateTimeConversionOption { NoConversion, UserTime }

        public static string DatabaseConnectionString
        {
            get
            {
                // Outside a web app (tests), once System.Web is loaded its configuration no longer sees
                // the app domain's config file, so that file is then read directly.
                ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["MelteTro"]
                    ?? ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["MelteTro"];
                return setting != null ? setting.ConnectionString : ConfigurationManager.AppSettings["MelteTro"];
            }
        }

        /// <summary>
        /// UserTime turns datetime values of DataTables filled by this class into local time;
        /// NoConversion leaves them as stored.
        /// </summary>
        public DateTimeConversionOption DateTimeConversion { get; set; }

        private readonly List<SqlParameter> _parameters = new List<SqlParameter>();
        private SqlConnection _connection;

        public void AddParameter(string name, object value)
        {
            _parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
        }

        private SqlCommand Command(string procedure)
        {
            if (_connection == null)
            {
                _connection = new SqlConnection(DatabaseConnectionString);
                _connection.Open();
            }
            SqlCommand command = new SqlCommand(procedure, _connection);
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddRange(_parameters.ToArray());
            _parameters.Clear();
            return command;
        }

        /// <summary>
        /// Runs the procedure and returns its rows; the connection stays open until this object is
        /// disposed.
        /// </summary>
        public SqlDataReader Execute(string procedure, SqlDataReader reader)
        {
            if (reader != null)
            {
                reader.Dispose();
            }
            using (SqlCommand command = Command(procedure))
            {
                return command.ExecuteReader();
            }
        }

        public void Execute(string procedure)
        {
            using (SqlCommand command = Command(procedure))
            {
                command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(string procedure)
        {
            using (SqlCommand command = Command(procedure))
            {
                object value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        /// <summary>
        /// Runs the procedure into a table whose columns have the given names and types.
        /// </summary>
        public DataTable ExecuteTable(string procedure, params object[] columns)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < columns.Length; i += 2)
            {
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            }
            using (SqlDataReader reader = Execute(procedure, null))
            {
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    foreach (DataColumn column in table.Columns)
                    {
                        object value = reader[column.ColumnName];
                        if (value is DateTime && DateTimeConversion == DateTimeConversionOption.UserTime)
                        {
                            value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc).ToLocalTime();
                        }
                        row[column] = value == DBNull.Value ? value : Convert.ChangeType(value, column.DataType);
                    }
                    table.Rows.Add(row);
                }
            }
            return table;
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }
    }

    public static class DBSystemLog
    {
        private static readonly object _lock = new object();

        internal static string LogFolder
        {
            get
            {
                string folder = ConfigurationManager.AppSettings["MelteTro.LogFolder"];
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".run", "logs");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Appends one line to the named file in the log folder, with the time first when
        /// timeStamp is set.
        /// </summary>
        public static void WriteToLogFile(bool timeStamp, string fileName, string text)
        {
            string line = (timeStamp ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " : "") + text + Environment.NewLine;
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(LogFolder, fileName), line);
            }
        }

        public static void WriteToLogFile(string fileName, string text)
        {
            WriteToLogFile(true, fileName, text);
        }
    }

    public static class PageError
    {
        public static void LogError(Exception ex)
        {
            DBSystemLog.WriteToLogFile(true, "PageErrors.log", ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }
}
