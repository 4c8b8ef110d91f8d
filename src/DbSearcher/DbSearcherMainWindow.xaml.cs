/*
 * Runs a database value search from a single window. Connecting builds a Connector and loads its
 * table of data types, and the search inputs are enabled only after that load succeeds. A search
 * passes the chosen type, the criteria text and the like and .NET-type flags to the connector's
 * asynchronous search. The search reports back through ProgressChanged and RunWorkerCompleted. The
 * handlers share _connector, _dataTypes and _start, so a search depends on an earlier successful
 * connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace DBSearch {
    /// <summary>
    /// MainWindow as view for the database search tool
    /// </summary>
    public partial class DbSearcherMainWindow : Window {
        Connector _connector;
        DataSet _result;
        DataTable _dataTypes;
        /// <summary>
        /// Set when a search starts and read on completion to show the elapsed time.
        /// </summary>
        DateTime _start;

        /// <summary>
        /// Default constructor
        /// </summary>
        public DbSearcherMainWindow() {
            InitializeComponent();
        }

        private void ConnectGetTypes_Click(object sender, RoutedEventArgs e) {
            try {
                // The search inputs stay disabled until the types load, so a failed connect leaves
                // them off.
                EnableSearch(false);
                Connector.Logger.LogInformation("Try to connect server and get types.");
                string provider = DbProvider.SelectedValue.ToString();
                this._connector = new Connector(provider, ConnectionString.Text);
                _dataTypes = _connector.GetDataTypes();
                ApplyTypeView(true);
                // Binding to DefaultView shows the rows in the TypeName order that ApplyTypeView
                // has just set.
                ColumnType.DataContext = this._dataTypes.DefaultView;
                EnableSearch(true);
                Connector.Logger.LogInformation("Finish connection and got types.");
            }
            catch (Exception ex) {
                Connector.Logger.LogError(ex);
                MessageBox.Show("The following error occoures:\n" + Connector.Logger.CreateExceptionMessage(ex), "Error!");
            }
        }

        private void Search_Click(object sender, RoutedEventArgs e) {
            ControlsEnabled(false);

            // The value is passed as it is: the search sends it as a parameter.
            Connector.Logger.LogInformation("Begin async search of " + SearchCriteria.Text);

            ProgressRunning.IsIndeterminate = true;
            // Without a selected type there is nothing to search, so the progress bar and controls
            // are restored and no search starts.
            if (ColumnType.SelectedItem == null) {
                ProgressRunning.IsIndeterminate = false;
                ControlsEnabled(true);
                return;
            }
            // With .NET types the item is a plain string from ApplyTypeView's list; otherwise it
            // is a DataRowView, and its TypeName column is used.
            string columnType = (DotNetTypes.IsChecked.Value) 
                ? ColumnType.SelectedItem.ToString()
                : ((DataRowView)ColumnType.SelectedItem).Row["TypeName"].ToString();

            _start = DateTime.Now;
            RequiredTime.Content = "";
            ProcessState.Content = "";
            // A check box that is unset counts as false. The call returns at once, and the two
            // handlers run later as the search reports progress and completion.
            this._connector.SearchValueAsync(columnType, DotNetTypes.IsChecked.HasValue? DotNetTypes.IsChecked.Value : false, SearchCriteria.Text, LikeSearch.IsChecked.HasValue? LikeSearch.IsChecked.Value : false,
                ProgressChanged, RunWorkerCompleted);
            Connector.Logger.LogInformation("End search method");
        }

        void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // Runs once the background search ends; e.Result must be a DataSet, and a failed
            // search surfaces here when Result is read, after the controls are restored.
            ProgressRunning.IsIndeterminate = false;
            ControlsEnabled(true);
            this._result = (DataSet)e.Result;
            TableResult.DataContext = this._result.Tables;
            // The first table is selected only when the result has any tables.
            if (_result.Tables.Count > 0)
                TableResult.SelectedIndex = 0;
            // The elapsed TimeSpan shows as hours, minutes, seconds and four fractional digits;
            // for example, 83.5 seconds shows as 00:01:23:5000.
            RequiredTime.Content = string.Format(@"Search time: {0:hh\:mm\:ss\:ffff}", (DateTime.Now - _start));
        }

        void ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // A progress report that carries anything other than an object array is ignored.
            if (!(e.UserState is object[]))
                return;
            object[] userObjects = (object[])e.UserState;
            if (!(userObjects[0] is int) || !(userObjects[0] is int))
                return;
            // Element 0 is taken as the total table count and element 1 as the number of tables
            // finished.
            int max = (int)userObjects[0];
            int current = (int)userObjects[1];
            // Dividing 100 by max first gives the share of one table, e.g. 3 of 12 tables gives
            // 100 / 12 * 3 = 25.00%.
            double percentDone = 100d / max * current;
            ProcessState.Content = string.Format("{0}/{1} tables done ({2:0.00}%)", current, max, percentDone);

        }

        /// <summary>
        /// Locks or unlocks every input, including the connect controls, so Connect cannot replace
        /// _connector while a search runs.
        /// </summary>
        private void ControlsEnabled(bool isEnabled) {
            Search.IsEnabled =
            Connect.IsEnabled =
            SearchCriteria.IsEnabled =
            LikeSearch.IsEnabled =
            DbProvider.IsEnabled =
            ColumnType.IsEnabled =
            DotNetTypes.IsEnabled =
            ConnectionString.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Changes only the search inputs and leaves the provider, the connection string and
        /// Connect usable, so the user can retry a connection.
        /// </summary>
        private void EnableSearch(bool isEnabled) {
            Search.IsEnabled =
            SearchCriteria.IsEnabled =
            LikeSearch.IsEnabled =
            DotNetTypes.IsEnabled =
            ColumnType.IsEnabled = isEnabled;
        }

        private void TableResult_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Results binds to whichever DataTable is selected in TableResult.
            Results.DataContext = TableResult.SelectedValue;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.EnableSearch(false);
            DbProvider.ItemsSource = DBSearch.Properties.Settings.Default.DbProviders;
            // The saved index picks an entry from the DbProviders setting list.
            DbProvider.SelectedIndex = DBSearch.Properties.Settings.Default.DefaultDbProviderIndex;
            ConnectionString.Text = DBSearch.Properties.Settings.Default.DefaultConnectionString;
        }

        private void DotNetTypes_Checked(object sender, RoutedEventArgs e) {
            // A checked box means .NET types, so the database-type view is used when the box is
            // unchecked or undetermined.
            this.ApplyTypeView(!(DotNetTypes.IsChecked.HasValue ? DotNetTypes.IsChecked.Value : false));
        }

        private void ApplyTypeView(bool dbTypes) {
            if (dbTypes) {
                this._dataTypes.DefaultView.Sort = "TypeName ASC";
                this.ColumnType.DataContext = this._dataTypes;
            }
            else {
                List<string> dataTypes = new List<string>();
                // The DataType column can repeat across rows, so each value is added once and the
                // names are sorted into a plain string list.
                foreach (DataRow row in _dataTypes.Rows) {
                    if (!dataTypes.Contains(row["DataType"].ToString()))
                        dataTypes.Add(row["DataType"].ToString());
                }
                dataTypes.Sort();
                this.ColumnType.DataContext = dataTypes;
            }
        }
    }
}
