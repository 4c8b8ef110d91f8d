/*
 * Exercises Connector against a live MySQL database and Connector.Logger against a temporary file.
 * MariaDbFixture rebuilds the database once for the test class. Each search test goes through
 * Search, which starts SearchValueAsync and blocks until it completes, then reads cells with
 * Values. The seeded rows fix every expected table, row and progress count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DBSearch;
using MySql.Data.MySqlClient;
using Xunit;

namespace DbSearch.Tests {
    /// <summary>
    /// Creates the test database on the MariaDB server that .ci/run starts.
    /// </summary>
    public class MariaDbFixture {
        /// <summary>
        /// Must equal a name registered in Connector's static constructor, or GetFactory throws.
        /// </summary>
        public const string Provider = "MySql.Data.MySqlClient";
        public readonly string ConnectionString;

        public MariaDbFixture() {
            string server = Environment.GetEnvironmentVariable("DBSEARCHER_TEST_SERVER")
                ?? "Server=127.0.0.1;Port=3306;User ID=dbsearch;Password=dbsearch";
            using (MySqlConnection connection = new MySqlConnection(server)) {
                connection.Open();
                // Drops and recreates the database, so every run starts from these exact rows.
                new MySqlCommand(@"
DROP DATABASE IF EXISTS dbsearcher_test;
CREATE DATABASE dbsearcher_test;
USE dbsearcher_test;
CREATE TABLE people (id INT, name VARCHAR(40), city CHAR(10));
INSERT INTO people VALUES (1, 'Anna', 'Berlin'), (2, 'O''Brien', 'Dublin');
CREATE TABLE orders (id INT, customer VARCHAR(40), note TEXT);
INSERT INTO orders VALUES (1, 'Anna', 'Berlin'), (2, 'Ben', 'call Anna');
CREATE TABLE products (id INT, title VARCHAR(40), code CHAR(10));
INSERT INTO products VALUES (1, 'Berlin', 'L1'), (2, 'Lamp', 'L2');", connection).ExecuteNonQuery();
            }
            // Connector keeps only columns whose catalog or schema equals connection.Database, so
            // this suffix picks the searched tables and yields result names like
            // dbsearcher_test.people.
            this.ConnectionString = server + ";Database=dbsearcher_test";
        }
    }

    public class ConnectorTests : IClassFixture<MariaDbFixture> {
        readonly MariaDbFixture _db;

        public ConnectorTests(MariaDbFixture db) {
            this._db = db;
        }

        /// <summary>
        /// Runs the search as the window does and waits for its RunWorkerCompleted handler.
        /// </summary>
        DataSet Search(string columnType, bool dotNetTypes, string value, bool likeSearch, List<object[]> states = null) {
            ManualResetEventSlim done = new ManualResetEventSlim();
            RunWorkerCompletedEventArgs completed = null;
            // The list is locked because, without a synchronization context, progress callbacks
            // may run on pool threads.
            new Connector(MariaDbFixture.Provider, this._db.ConnectionString).SearchValueAsync(columnType, dotNetTypes, value, likeSearch,
                (s, e) => { if (states != null) lock (states) states.Add((object[])e.UserState); },
                (s, e) => { completed = e; done.Set(); });
            // Waits at most 30 seconds; reading Result rethrows any worker exception, so a failing
            // search fails here.
            Assert.True(done.Wait(30000));
            return (DataSet)completed.Result;
        }

        static string[] Values(DataSet result, string table, string column) {
            return result.Tables[table].Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }

        [Fact]
        public void GetDataTypes_ListsTypeNamesWithDotNetTypes() {
            DataTable types = new Connector(MariaDbFixture.Provider, this._db.ConnectionString).GetDataTypes();

            DataRow varchar = types.Rows.Cast<DataRow>().Single(r => r["TypeName"].ToString() == "VARCHAR");
            Assert.Equal("System.String", varchar["DataType"].ToString());
        }

        [Fact]
        public void SearchValueAsync_ByDatabaseType_ReturnsOneTablePerTableWithMatches() {
            List<object[]> states = new List<object[]>();
            DataSet result = this.Search("VARCHAR", false, "Anna", false, states);

            // Products has a VARCHAR title but no Anna, so it adds no table; orders matches only
            // on customer, since its note is TEXT.
            Assert.Equal(new[] { "dbsearcher_test.orders", "dbsearcher_test.people" },
                result.Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n));
            Assert.Equal(new[] { "Anna" }, Values(result, "dbsearcher_test.people", "name"));
            Assert.Equal(new[] { "1" }, Values(result, "dbsearcher_test.orders", "id"));
            // Progress events may arrive after completion, so this polls for up to 5 seconds; all
            // three tables have VARCHAR columns, hence three events.
            Assert.True(SpinWait.SpinUntil(() => { lock (states) return states.Count == 3; }, 5000));
            // Sorted because delivery order is not fixed; each state is { table count, tables done
            // }, giving 3/1 to 3/3.
            Assert.Equal(new[] { "3/1", "3/2", "3/3" }, states.Select(s => s[0] + "/" + s[1]).OrderBy(s => s));
        }

        [Fact]
        public void SearchValueAsync_LikeSearch_FindsValueInsideText() {
            DataSet result = this.Search("TEXT", false, "Anna", true);

            // Only orders has a TEXT column; the parameter %Anna% matches call Anna but not
            // Berlin.
            Assert.Equal(new[] { "call Anna" }, Values(result, "dbsearcher_test.orders", "note"));
        }

        [Fact]
        public void SearchValueAsync_ByDotNetType_SearchesCharVarcharAndTextColumns() {
            // System.String is mapped through the DataTypes schema to database type names; the
            // test expects CHAR, VARCHAR and TEXT, so Berlin is found in people.city,
            // products.title and orders.note.
            DataSet result = this.Search("System.String", true, "Berlin", false);

            Assert.Equal(new[] { "1" }, Values(result, "dbsearcher_test.people", "id"));
            Assert.Equal(new[] { "1" }, Values(result, "dbsearcher_test.orders", "id"));
            Assert.Equal(new[] { "1" }, Values(result, "dbsearcher_test.products", "id"));
        }

        [Fact]
        public void SearchValueAsync_ValueWithQuote_IsFound() {
            // Sent as the @value parameter, the quote needs no escaping, unlike the doubled quote
            // in the seed SQL.
            DataSet result = this.Search("VARCHAR", false, "O'Brien", false);

            Assert.Equal(new[] { "O'Brien" }, Values(result, "dbsearcher_test.people", "name"));
        }

        [Fact]
        public void Constructor_UnknownProvider_Throws() {
            // DbProviderFactories.GetFactory throws ArgumentException for a name that was never
            // registered.
            Assert.Throws<ArgumentException>(() => new Connector("No.Such.Provider", this._db.ConnectionString));
        }
    }

    public class LoggerTests {
        [Fact]
        public void Logger_WritesByLevel_WithInnerMessagesAndStackTrace() {
            Connector.Logger.FileName = Path.GetTempFileName();
            Exception error;
            try {
                throw new InvalidOperationException("outer", new Exception("inner"));
            }
            catch (Exception ex) {
                error = ex;
            }

            // Off blocks even errors; Error then blocks information, since TraceLevel orders Off,
            // Error, Warning, Info, Verbose.
            Connector.Logger.TraceLevel = TraceLevel.Off;
            Connector.Logger.LogError("off");
            Connector.Logger.TraceLevel = TraceLevel.Error;
            Connector.Logger.LogInformation("hidden");
            Connector.Logger.LogError(error);
            Connector.Logger.TraceLevel = TraceLevel.Info;
            Connector.Logger.LogInformation("shown");

            string log = File.ReadAllText(Connector.Logger.FileName);
            File.Delete(Connector.Logger.FileName);
            Assert.DoesNotContain("off", log);
            Assert.DoesNotContain("hidden", log);
            // LogError(Exception) puts each message on its own line, outer before inner.
            Assert.Contains("Error: outer" + Environment.NewLine + "inner", log);
            // The stack trace names the method that threw, which is this test.
            Assert.Contains(nameof(Logger_WritesByLevel_WithInnerMessagesAndStackTrace), log);
            Assert.Contains("Info: shown", log);
        }
    }
}
