/*
 * Fills a statistics window with counts read from the connected database when the window loads. It
 * shows the number of rows in information_schema.tables and the number of objects of each of five
 * constraint kinds in sys.objects. Both queries share one connection from the injected
 * SqlConnectionFactory. Neither command opens it, so the code relies on the factory returning it
 * already open.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using DbSearch.Helpers;

namespace DbSearch
{
    public partial class DatabaseStatisticsWindow
    {
        private SqlConnectionFactory SqlConnectionFactory { get; set; }

        public DatabaseStatisticsWindow(SqlConnectionFactory sqlConnectionFactory)
        {
            InitializeComponent();
            SqlConnectionFactory = sqlConnectionFactory;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (var sqlConnection = SqlConnectionFactory.GetSqlConnection())
            {
                using (var sqlCommand = new SqlCommand(@"SELECT count(*) FROM information_schema.tables;", sqlConnection))
                {
                    // COUNT(*) comes back as a boxed int, which the cast unboxes before
                    // formatting.
                    textTablesCount.Text = ((int)sqlCommand.ExecuteScalar()).ToString();
                }

                using (
                    var sqlCommand =
                        new SqlCommand(
                            @"
SELECT type_desc AS ConstraintType, COUNT(*) AS ConstraintsCount
FROM sys.objects
WHERE type_desc IN ('PRIMARY_KEY_CONSTRAINT','FOREIGN_KEY_CONSTRAINT','UNIQUE_CONSTRAINT','DEFAULT_CONSTRAINT','CHECK_CONSTRAINT')
GROUP BY type_desc;
                    ",
                            sqlConnection))
                {
                    // GROUP BY yields one row per constraint kind that exists. A kind with no
                    // objects returns no row, so its text block keeps its initial text.
                    using (var dataReader = sqlCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Upper-casing lets the switch match whatever case the server returns.
                            var constraintType = ((string) dataReader["ConstraintType"]).ToUpper();
                            var constraintsCount = (int)dataReader["ConstraintsCount"];

                            switch (constraintType)
                            {
                                case "PRIMARY_KEY_CONSTRAINT":
                                    textPrimaryKeyConstraintCount.Text = constraintsCount.ToString();
                                    break;
                                case "FOREIGN_KEY_CONSTRAINT":
                                    textForeignKeyConstraintCount.Text = constraintsCount.ToString();
                                    break;
                                case "UNIQUE_CONSTRAINT":
                                    textUniqueConstraintCount.Text = constraintsCount.ToString();
                                    break;
                                case "DEFAULT_CONSTRAINT":
                                    textDefaultConstraintCount.Text = constraintsCount.ToString();
                                    break;
                                case "CHECK_CONSTRAINT":
                                    textCheckConstraintCount.Text = constraintsCount.ToString();
                                    break;
                                default:
                                    // The WHERE clause admits only the five names above, so this
                                    // branch runs only if a returned name matches none of them.
                                    // The exception leaves Window_Loaded and reaches the
                                    // dispatcher handler in App.
                                    throw new ApplicationException("Unexpected constraint type");
                            }
                        }
                    }
                }
            }
        }
    }
}
