/*
 * Renames DEFAULT constraints to the DF_<table>_<column> pattern in three user steps that share
 * window state. Loading reads every default constraint into DbConstraintList and enables script
 * generation. Generating turns each non-matching name into an sp_rename statement held in
 * ScriptString and enables execution only when that script is non-empty. Executing runs the whole
 * script as one batch and then disables both later steps, so the next run must start with a fresh
 * load.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;
using DbSearch.Helpers;
using DbSearch.Models;

namespace DbSearch
{
    public partial class StandardizationWindow
    {
        private SqlConnectionFactory SqlConnectionFactory;
        private List<DbConstraint> DbConstraintList;
        private string ScriptString;

        public StandardizationWindow(SqlConnectionFactory sqlConnectionFactory)
        {
            InitializeComponent();
            SqlConnectionFactory = sqlConnectionFactory;
            DbConstraintList = new List<DbConstraint>();
        }

        private void btnLoadConstraintsInformation_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps repeated loads from listing a constraint twice.
            DbConstraintList.Clear();

            using (var sqlConnection = SqlConnectionFactory.GetSqlConnection())
            {
                // The query reads only sys.default_constraints and tags every row with the literal
                // DEFAULT_CONSTRAINT, joining each constraint to its single parent column. ORDER
                // BY 2, 1 sorts by schema, then constraint name.
                using (var sqlCommand = new SqlCommand(
                    @"
SELECT DC.Name AS ConstraintName, OBJECT_SCHEMA_NAME(DC.parent_object_id) AS SchemaName, T.Name AS TableName, C.Name AS ColumnName, 'DEFAULT_CONSTRAINT' AS ConstraintType
FROM sys.default_constraints DC
INNER JOIN sys.columns C on C.object_id = DC.parent_object_id and C.column_id = DC.parent_column_id
INNER JOIN sys.tables T on T.object_id = C.object_id
ORDER BY 2, 1;
", sqlConnection))
                {
                    using (var dataReader = sqlCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var dbConstraint = new DbConstraint
                            {
                                ConstraintName = (string)dataReader["ConstraintName"],
                                SchemaName = (string)dataReader["SchemaName"],
                                TableName = (string)dataReader["TableName"],
                                ColumnName = (string)dataReader["ColumnName"],
                            };

                            // Rows from this query only ever reach the Default case; the other
                            // cases map names it never emits.
                            switch (dataReader["ConstraintType"].ToString().ToUpper())
                            {
                                case "PRIMARY_KEY_CONSTRAINT":
                                    dbConstraint.ConstraintType = ConstraintType.PrimaryKey;
                                    break;

                                case "FOREIGN_KEY_CONSTRAINT":
                                    dbConstraint.ConstraintType = ConstraintType.ForeignKey;
                                    break;

                                case "UNIQUE_CONSTRAINT":
                                    dbConstraint.ConstraintType = ConstraintType.Unique;
                                    break;

                                case "DEFAULT_CONSTRAINT":
                                    dbConstraint.ConstraintType = ConstraintType.Default;
                                    break;

                                case "CHECK_CONSTRAINT":
                                    dbConstraint.ConstraintType = ConstraintType.Check;
                                    break;
                            }

                            DbConstraintList.Add(dbConstraint);
                        }
                    }
                }
            }

            // Writes one line per constraint. For example, schema dbo and constraint OldName on
            // table Orders, column Qty give 'dbo.OldName - DEFAULT constraint on dbo.Orders.Qty'.
            tbOutput.Text = string.Join("\r\n", DbConstraintList.Select(s => string.Format("{0}.{1} - DEFAULT constraint on {0}.{2}.{3}"
                , s.SchemaName, s.ConstraintName, s.TableName, s.ColumnName)));

            btnGenerateScript.IsEnabled = true;
        }

        private void btnGenerateScript_Click(object sender, RoutedEventArgs e)
        {
            var sbOutput = new StringBuilder();

            foreach (var dbConstraint in DbConstraintList)
            {
                // The comparison ignores case, so for table Orders and column Qty an existing name
                // df_orders_qty counts as matching and yields no statement, while OldName yields
                // one.
                var newConstraintName = string.Format("DF_{0}_{1}", dbConstraint.TableName, dbConstraint.ColumnName);
                if (!string.Equals(dbConstraint.ConstraintName, newConstraintName, StringComparison.OrdinalIgnoreCase))
                {
                    // Single quotes are doubled because each value sits inside a T-SQL string
                    // literal. The first argument qualifies the constraint with its schema, for
                    // example EXEC sp_rename 'dbo.OldName', 'DF_Orders_Qty', 'OBJECT';.
                    sbOutput.AppendFormat("EXEC sp_rename '{0}.{1}', '{2}', 'OBJECT';\r\n",
                        dbConstraint.SchemaName.Replace("'", "''"),
                        dbConstraint.ConstraintName.Replace("'", "''"),
                        newConstraintName.Replace("'", "''"));
                }
            }

            ScriptString = sbOutput.ToString();

            tbOutput.Text = ScriptString;

            // An empty script means every constraint already follows the pattern; Execute is
            // disabled.
            if (string.IsNullOrEmpty(ScriptString))
            {
                btnExecuteScript.IsEnabled = false;
                MessageBox.Show("There is nothing to fix.");
                return;
            }

            btnExecuteScript.IsEnabled = true;
        }

        private void btnExecuteScript_Click(object sender, RoutedEventArgs e)
        {
            using (var sqlConnection = SqlConnectionFactory.GetSqlConnection())
            {
                // The whole script goes out as one command, so all renames run in one batch on one
                // connection. The result of ExecuteScalar is not used.
                using (var sqlCommand = new SqlCommand(ScriptString, sqlConnection))
                {
                    sqlCommand.ExecuteScalar();
                }
            }

            MessageBox.Show("Script has been executed.");

            // Disabling both buttons stops the old list and script from being reused after the
            // renames, so the next run begins with a fresh load.
            tbOutput.Clear();
            btnGenerateScript.IsEnabled = false;
            btnExecuteScript.IsEnabled = false;
        }

    }
}
