/*
 * Collects a data source and an optional SQL Server login, then tests them by opening a connection
 * through SqlConnectionFactory before accepting them. The caller reads SelectedConnectionData
 * after the window closes. It stays null when the user cancels or the test fails.
 */
using System;
using System.Windows;
using DbSearch.Helpers;
using DbSearch.Models;

namespace DbSearch
{
    public partial class DataSourceSelectionWindow
    {
        public ConnectionData SelectedConnectionData { get; set; }

        public DataSourceSelectionWindow()
        {
            InitializeComponent();
        }

        private string EnteredDataSource
        {
            get { return tbDataSource.Text; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(EnteredDataSource))
            {
                MessageBox.Show("Please type data source or choose it from drop down list");
                return;
            }
            // Rejects the case where exactly one of user and password is filled in. Both empty or
            // both filled passes.
            if ((string.IsNullOrWhiteSpace(tbUserID.Text) && !string.IsNullOrWhiteSpace(pbPassword.Password)) ||
                (!string.IsNullOrWhiteSpace(tbUserID.Text) && string.IsNullOrWhiteSpace(pbPassword.Password)))
            {
                MessageBox.Show(
                    "Please specify both, username and password, to use SQL Server authentication or specify none to use Windows authentication.");
                return;
            }

            var connectionData = new ConnectionData {DataSource = EnteredDataSource, UserID = tbUserID.Text, Password = pbPassword.Password};

            var sqlConnectionFactory = new SqlConnectionFactory(connectionData);
            var isValidationSuccessful = false;
            try
            {
                // The empty using block only disposes the connection, so this test depends on
                // GetSqlConnection itself connecting. Any exception it throws lands in the catch.
                using (sqlConnectionFactory.GetSqlConnection())
                {

                }
                isValidationSuccessful = true;
            }
            catch (Exception exception)
            {
                MessageBox.Show("Could not connect to the data source. " + exception.Message);
            }

            // On failure the window stays open with the entered values, so the user can correct
            // them and press OK again.
            if (isValidationSuccessful)
            {
                SelectedConnectionData = connectionData;
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
