using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace DBSearch {
    /// <summary>
    /// Connects to a database through an ADO.NET provider and searches a value in its columns.
    /// </summary>
    public class Connector {
        DbProviderFactory _factory;
        string _connectionString;

        /// <summary>
        /// Registers the providers named in Settings.DbProviders, since .NET has no machine-wide list.
        /// </summary>
        static Connector() {
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", System.Data.SqlClient.SqlClientFactory.Instance);
            DbProviderFactories.RegisterFactory("MySql.Data.MySqlClient", MySql.Data.MySqlClient.MySqlClientFactory.Instance);
        }

        /// <summary>
        /// Creates a connector for the provider; an unknown provider name throws.
        /// </summary>
        /// <param name="provider">The invariant name of the provider.</param>
        /// <param name="connectionString">The connection string for the provider.</param>
        public Connector(string provider, string connectionString) {
            this._factory = DbProviderFactories.GetFactory(provider);
            this._connectionString = connectionString;
        }

        /// <summary>
        /// Returns the data types of the database (columns TypeName and DataType among others).
        /// </summary>
        /// <returns>The DataTypes schema of the connection.</returns>
        public DataTable GetDataTypes() {
            using (DbConnection connection = this.OpenConnection()) {
                return connection.GetSchema("DataTypes");
            }
        }

        /// <summary>
        /// Searches the value in every column of the type in the background. The result of the
        /// worker is a DataSet with one table of matching rows per database table.
        /// </summary>
        /// <param name="columnType">The database type, or the .NET type with dotNetTypes.</param>
        /// <param name="dotNetTypes">Whether columnType is a .NET type.</param>
        /// <param name="value">The value to search.</param>
        /// <param name="likeSearch">Whether the columns only have to contain the value.</param>
        /// <param name="progressChanged">Gets the user state { table count, tables done }.</param>
        /// <param name="runWorkerCompleted">Gets the DataSet, or the error of the search.</param>
        public void SearchValueAsync(string columnType, bool dotNetTypes, string value, bool likeSearch,
            ProgressChangedEventHandler progressChanged, RunWorkerCompletedEventHandler runWorkerCompleted) {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += delegate(object sender, DoWorkEventArgs e) {
                e.Result = this.SearchValue(worker, columnType, dotNetTypes, value, likeSearch);
            };
            worker.ProgressChanged += progressChanged;
            worker.RunWorkerCompleted += runWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private DataSet SearchValue(BackgroundWorker worker, string columnType, bool dotNetTypes, string value, bool likeSearch) {
            DataSet result = new DataSet();
            using (DbConnection connection = this.OpenConnection()) {
                // The database types searched: the one given, or each whose .NET type is given.
                HashSet<string> types = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (!dotNetTypes)
                    types.Add(columnType);
                else
                    foreach (DataRow row in connection.GetSchema("DataTypes").Rows)
                        if (row["DataType"].ToString() == columnType)
                            types.Add(row["TypeName"].ToString());

                DbCommandBuilder builder = this._factory.CreateCommandBuilder();
                string comparison = likeSearch ? " LIKE @value" : " = @value";
                // The conditions on the matching columns, by table in the order of the schema;
                // each table is { schema.table, its quoted name }.
                Dictionary<string, List<string>> conditionsOf = new Dictionary<string, List<string>>();
                List<string[]> tables = new List<string[]>();
                foreach (DataRow row in connection.GetSchema("Columns").Rows) {
                    if (!string.Equals(row["TABLE_CATALOG"].ToString(), connection.Database, StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(row["TABLE_SCHEMA"].ToString(), connection.Database, StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (!types.Contains(row["DATA_TYPE"].ToString()))
                        continue;
                    string schema = row["TABLE_SCHEMA"].ToString();
                    string table = row["TABLE_NAME"].ToString();
                    string name = schema + "." + table;
                    if (!conditionsOf.ContainsKey(name)) {
                        conditionsOf[name] = new List<string>();
                        tables.Add(new string[] { name, builder.QuoteIdentifier(schema) + "." + builder.QuoteIdentifier(table) });
                    }
                    conditionsOf[name].Add(builder.QuoteIdentifier(row["COLUMN_NAME"].ToString()) + comparison);
                }

                int tablesDone = 0;
                foreach (string[] table in tables) {
                    using (DbCommand command = connection.CreateCommand()) {
                        command.CommandText = "SELECT * FROM " + table[1] + " WHERE " + string.Join(" OR ", conditionsOf[table[0]].ToArray());
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@value";
                        parameter.Value = likeSearch ? "%" + value + "%" : value;
                        command.Parameters.Add(parameter);

                        DataTable found = new DataTable(table[0]);
                        using (DbDataReader reader = command.ExecuteReader())
                            found.Load(reader);
                        if (found.Rows.Count > 0)
                            result.Tables.Add(found);
                    }
                    tablesDone++;
                    worker.ReportProgress(tablesDone * 100 / tables.Count, new object[] { tables.Count, tablesDone });
                }
            }
            return result;
        }

        private DbConnection OpenConnection() {
            DbConnection connection = this._factory.CreateConnection();
            connection.ConnectionString = this._connectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Appends log entries to a file, one line each with time and level.
        /// </summary>
        public static class Logger {
            static readonly object _lock = new object();

            /// <summary>
            /// The file the entries are appended to.
            /// </summary>
            public static string FileName { get; set; }

            /// <summary>
            /// Info or Verbose logs information and errors; Off logs nothing; the rest logs errors.
            /// </summary>
            public static TraceLevel TraceLevel { get; set; }

            /// <summary>
            /// Logs the message when the level is Info or Verbose.
            /// </summary>
            public static void LogInformation(string message) {
                if (TraceLevel >= TraceLevel.Info)
                    Write(TraceLevel.Info, message);
            }

            /// <summary>
            /// Logs the message unless the level is Off.
            /// </summary>
            public static void LogError(string message) {
                if (TraceLevel != TraceLevel.Off)
                    Write(TraceLevel.Error, message);
            }

            /// <summary>
            /// Logs the exception with its inner ones unless the level is Off.
            /// </summary>
            public static void LogError(Exception ex) {
                LogError(CreateExceptionMessage(ex));
            }

            /// <summary>
            /// The message of the exception and of each inner one, then the stack trace.
            /// </summary>
            public static string CreateExceptionMessage(Exception ex) {
                StringBuilder message = new StringBuilder();
                for (Exception inner = ex; inner != null; inner = inner.InnerException)
                    message.AppendLine(inner.Message);
                message.Append(ex.StackTrace);
                return message.ToString();
            }

            private static void Write(TraceLevel level, string message) {
                lock (_lock) {
                    File.AppendAllText(FileName, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
        }
    }
}
