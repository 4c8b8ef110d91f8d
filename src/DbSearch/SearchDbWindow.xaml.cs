/*
 * Searches the connected database for a typed substring in object names, in text column values, or
 * both, and writes a report into the output box. btnSearch_Click opens one connection and passes
 * it to the structure search and then the data search. It also passes one StringBuilder, a shared
 * result counter and an overflow flag, so both searches draw on the single limit
 * Settings.Instance.SearchResultsLimit. Each search loads candidates from the catalog views, then
 * appends one 'Found:' line per hit until the counter reaches the limit.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using DbSearch.Helpers;
using DbSearch.Models;

namespace DbSearch
{
    public partial class SearchDbWindow
    {
        private SqlConnectionFactory SqlConnectionFactory { get; set; }

        public SearchDbWindow(SqlConnectionFactory sqlConnectionFactory)
        {
            InitializeComponent();
            SqlConnectionFactory = sqlConnectionFactory;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Only the empty string is rejected, so whitespace-only text is searched as typed.
            if (string.IsNullOrEmpty(tbOccurrence.Text))
            {
                MessageBox.Show("Occurrence should not be empty.");
                return;
            }
            // IsChecked is bool?, so a null (indeterminate) state counts as unchecked here.
            if (chkSearchInStructure.IsChecked != true && chkSearchInData.IsChecked != true)
            {
                MessageBox.Show("Choose at least one area to search in.");
                return;
            }

            var sbOutput = new StringBuilder();
            sbOutput.AppendFormat("Searching for occurrence of '{0}' in database '{1}' ...\r\n", tbOccurrence.Text, SqlConnectionFactory.ConnectionData.DataSource);

            // Neither search opens this connection, so the code relies on GetSqlConnection
            // returning it open.
            using (var sqlConnection = SqlConnectionFactory.GetSqlConnection())
            {
                var resultsFound = 0;
                var additionalResults = false;

                if (chkSearchInStructure.IsChecked == true)
                {
                    SearchInStructure(sqlConnection, sbOutput, ref resultsFound, ref additionalResults);
                }
                if (chkSearchInData.IsChecked == true)
                {
                    SearchInData(sqlConnection, sbOutput, ref resultsFound, ref additionalResults);
                }

                // Either way the summary reports the number of lines shown. The flag only adds the
                // note that matches were left out.
                if (additionalResults)
                {
                    sbOutput.AppendLine(@"Results displayed: " + resultsFound);
                    sbOutput.AppendFormat("Search results limit is reached. There were other results.\r\n");
                }
                else
                {
                    sbOutput.AppendLine(@"Results found: " + resultsFound);
                }

            }

            tbOutput.Text = sbOutput.ToString();
        }

        /// <summary>
        /// Lists matching schemas, tables and columns. Like the data search, it checks the limit
        /// before printing, so the output never shows more lines than the count.
        /// </summary>
        private void SearchInStructure(SqlConnection sqlConnection, StringBuilder sbOutput, ref int resultsFound, ref bool additionalResults)
        {
            var dbObjectList = GetDbObjectList(sqlConnection);

            foreach (var dbObject in dbObjectList)
            {
                // With a limit of 3 and 5 matches, three lines print and the flag is set on the
                // fourth. With exactly 3 matches the loop ends without setting it.
                if (resultsFound == Settings.Instance.SearchResultsLimit)
                {
                    // scanned too much, exit
                    additionalResults = true;
                    break;
                }
                sbOutput.AppendFormat("Found: {0} {1}\r\n", dbObject.ObjectType, dbObject.FullName);
                resultsFound++;
            }
        }

        /// <summary>
        /// Runs one UNION ALL query over sys.schemas, sys.tables and sys.columns joined to
        /// sys.tables, returning bracket-quoted full names. ORDER BY 2, 1 lists schemas, then
        /// tables, then columns, each sorted by full name. The leading and trailing % make LIKE a
        /// substring match.
        /// </summary>
        private List<DbObject> GetDbObjectList(SqlConnection sqlConnection)
        {
            var dbObjectList = new List<DbObject>();

            using (var sqlCommand = new SqlCommand(
                @"
SELECT '[' + name + ']' AS FullName, 1 AS ObjectTypeOrder, 'SCHEMA' AS ObjectType FROM sys.schemas WHERE name LIKE N'%' + @occurrence + N'%'
UNION ALL
SELECT '[' + OBJECT_SCHEMA_NAME(object_id) + '].[' + name + ']' AS FullName, 2 AS ObjectTypeOrder, 'TABLE' AS ObjectType FROM sys.tables WHERE name LIKE N'%' + @occurrence + N'%'
UNION ALL
SELECT '[' + OBJECT_SCHEMA_NAME(T.object_id) + '].[' + T.name + '].[' + C.name + ']' AS FullName, 3 AS ObjectTypeOrder, 'COLUMN' AS ObjectType
FROM sys.columns C
INNER JOIN sys.tables T on T.object_id = C.object_id
WHERE C.name LIKE N'%' + @occurrence + N'%'
ORDER BY 2, 1;
",
                    sqlConnection))
            {
                // Wildcard characters are bracket-escaped so they match literally. '[' is escaped
                // first so the brackets added for '%' and '_' are not escaped again; for example,
                // 'a%_b' becomes 'a[%][_]b'.
                sqlCommand.Parameters.AddWithValue("@occurrence",
                    tbOccurrence.Text
                        .Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]"));

                using (var dataReader = sqlCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        var dbObject = new DbObject
                        {
                            FullName = (string)dataReader["FullName"],
                        };

                        // The query emits only these three literals, so every row gets one of
                        // these types.
                        switch (((string)dataReader["ObjectType"]).ToUpper())
                        {
                            case "SCHEMA":
                                dbObject.ObjectType = DbObjectType.Schema;
                                break;

                            case "TABLE":
                                dbObject.ObjectType = DbObjectType.Table;
                                break;

                            case "COLUMN":
                                dbObject.ObjectType = DbObjectType.Column;
                                break;
                        }

                        dbObjectList.Add(dbObject);
                    }
                }
            }
            return dbObjectList;
        }

        /// <summary>
        /// Queries each text-typed column in turn with its own command on the shared connection,
        /// counting matches against the counter the structure search left. If that search already
        /// filled the limit, the first column that returns any row sets the flag without printing
        /// it and ends the scan.
        /// </summary>
        private void SearchInData(SqlConnection sqlConnection, StringBuilder sbOutput, ref int resultsFound, ref bool additionalResults)
        {
            var dbColumnList = GetDbColumnList(sqlConnection);
            
            foreach (var dbColumn in dbColumnList)
            {
                // Identifiers cannot be parameters, so names are spliced in bracket-quoted with
                // any ']' doubled; a column named a]b becomes [a]]b]. XML columns are cast to
                // NVARCHAR(max) because LIKE does not accept the xml type.
                using (var sqlCommand = new SqlCommand(
                    string.Format(
                    @"SELECT {0} AS Value FROM [{1}].[{2}] WHERE {0} LIKE N'%' + @occurrence + N'%'",
                    dbColumn.ColumnDataType == ColumnDataType.XML ? string.Format("CAST([{0}] as NVARCHAR(max))", dbColumn.ColumnName.Replace("]", "]]")) : string.Format("[{0}]", dbColumn.ColumnName.Replace("]", "]]")),
                    dbColumn.SchemaName.Replace("]", "]]"),
                    dbColumn.TableName.Replace("]", "]]")),
                    sqlConnection))
                {
                    sqlCommand.Parameters.AddWithValue("@occurrence",
                        tbOccurrence.Text
                            .Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]"));

                    using (var dataReader = sqlCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // The limit is checked before the value is read, so a row beyond the
                            // limit is detected but never printed.
                            if (resultsFound == Settings.Instance.SearchResultsLimit)
                            {
                                additionalResults = true;
                                break;
                            }

                            // LIKE never matches NULL, so every row reaching here has a non-null
                            // value.
                            var value = dataReader["Value"].ToString();
                            sbOutput.AppendFormat("Found: '{0}' in [{1}].[{2}].[{3}]\r\n", value, dbColumn.SchemaName, dbColumn.TableName, dbColumn.ColumnName);
                            resultsFound++;
                        }
                    }
                }
                // Without this check, each remaining column would still be queried just to reach
                // the inner check on its first row.
                if (resultsFound == Settings.Instance.SearchResultsLimit)
                {
                    // scanned too much, exit
                    break;
                }
            }
        }

        /// <summary>
        /// Lists every column of a user table whose system type is one of seven character or xml
        /// types, sorted by table, then column name. Each row carries its schema so the data query
        /// can qualify the table.
        /// </summary>
        private List<DbColumn> GetDbColumnList(SqlConnection sqlConnection)
        {
            var dbColumnList = new List<DbColumn>();

            using (var sqlCommand = new SqlCommand(
                @"
SELECT OBJECT_SCHEMA_NAME(T.object_id) AS SchemaName, T.name AS TableName, C.name AS ColumnName, TY.Name AS ColumnDataType
FROM sys.columns C
INNER JOIN sys.tables T on T.object_id = C.object_id
INNER JOIN sys.types TY on TY.system_type_id = C.system_type_id
WHERE TY.name IN ('char', 'nchar', 'varchar', 'nvarchar', 'text', 'ntext', 'xml')
ORDER BY 2, 3;
",
                sqlConnection))
            {
                using (var dataReader = sqlCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        var dbColumn = new DbColumn
                        {
                            SchemaName = (string)dataReader["SchemaName"],
                            TableName = (string)dataReader["TableName"],
                            ColumnName = (string)dataReader["ColumnName"],
                        };

                        // The WHERE clause restricts type names to these seven, so every row lands
                        // in one case after upper-casing.
                        switch (((string)dataReader["ColumnDataType"]).ToUpper())
                        {
                            case "CHAR":
                                dbColumn.ColumnDataType = ColumnDataType.Char;
                                break;

                            case "NCHAR":
                                dbColumn.ColumnDataType = ColumnDataType.NChar;
                                break;

                            case "VARCHAR":
                                dbColumn.ColumnDataType = ColumnDataType.VarChar;
                                break;

                            case "NVARCHAR":
                                dbColumn.ColumnDataType = ColumnDataType.NVarChar;
                                break;

                            case "TEXT":
                                dbColumn.ColumnDataType = ColumnDataType.Text;
                                break;

                            case "NTEXT":
                                dbColumn.ColumnDataType = ColumnDataType.NText;
                                break;

                            case "XML":
                                dbColumn.ColumnDataType = ColumnDataType.XML;
                                break;
                        }

                        dbColumnList.Add(dbColumn);
                    }
                }
            }
            return dbColumnList;
        }

    }
}
