using DbSearch.Helpers;
using DbSearch.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DbSearch
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Properties
		public ConnectionData SelectedConnectionData { get; set; }
		#endregion

		#region Constructors
		public MainWindow()
		{
			this.InitializeComponent();
		}
		#endregion

		#region Methods
		private void btnSelectDataSource_Click(object sender, RoutedEventArgs e)
		{
			// This will execute when the user presses the 'Select data source' button.

			// Open the data souce selection window.
			var window = new DataSourceSelectionWindow()
			{
				Owner = this,
				ShowInTaskbar = false
			};
			// ShowDialog blocks until the selection window closes, so its result can be read right
			// after.
			window.ShowDialog();

			// If the user presses OK and the connection to the selected server succeeds,
			// proccess the selection.
			if (window.SelectedConnectionData != null)
			{
				// A null result means the user cancelled or the connection failed, and the current
				// selection and list are then left as they were.
				ApplyDataSourceSelection(window.SelectedConnectionData);
			}

		}

		private void ApplyDataSourceSelection(ConnectionData selectedConnectionData)
		{
			this.SelectedConnectionData = selectedConnectionData;

			// Rename the textblock.
			textSelectedDataSource.Text = this.SelectedConnectionData.DataSource;

			/* Get the list of databases and list it databases list. */
			var databases = GetDatabaseList(this.SelectedConnectionData);
			// The list is cleared first so databases from a previously chosen server never remain
			// alongside the new ones.
			lbDatabaseList.Items.Clear();
			foreach (var db in databases)
			{
				lbDatabaseList.Items.Add(db);
			}

		}

		/// <summary>
		/// Gets the list of databases which are available in the logged in instance.
		/// </summary>
		/// <param name="connectionData">Connection type for selected server</param>
		/// <returns>List of database names</returns>
		private List<string> GetDatabaseList(ConnectionData connectionData)
		{

			if (connectionData == null)
			{
				// The check runs before any connection is built, since the factory constructor
				// clones its argument and would fail on null.
				throw new ArgumentNullException(nameof(connectionData));
			}

			var dbList = new List<string>();

			SqlConnectionFactory connectionFactory = new SqlConnectionFactory(connectionData);

			// The connection is opened by the factory, and the using blocks close the reader,
			// command and connection even when a read throws.
			using (var conn = connectionFactory.GetSqlConnection())
			using (var cmd = new SqlCommand("SELECT name FROM sys.databases ORDER BY 1", conn))
			using (var reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					// Names are taken as text, in the order set by ORDER BY 1, which sorts on the
					// name column.
					dbList.Add(reader[0].ToString());
				}
			}

			return dbList;

		}

		private void lbDatabaseList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// This will be executed when the user changes the selection in databases list.

			// Check if anything was selected and enable the appropriate buttons depending on the result.
			var isSelected = lbDatabaseList.SelectedIndex > -1;

			btnShowStatistics.IsEnabled = isSelected;
			btnStandardizeConstraintNames.IsEnabled = isSelected;
			btnSearchDB.IsEnabled = isSelected;
		}

		private void btnSearchDB_Click(object sender, RoutedEventArgs e)
		{
			// This will execute when the user presses the 'Search DB' button.
			var connFactory = new SqlConnectionFactory(this.SelectedConnectionData, (string)lbDatabaseList.SelectedItem);
			var searchDbWindow = new SearchDbWindow(connFactory) { Owner = this, ShowInTaskbar = false };
			searchDbWindow.ShowDialog();
		}

		private void btnStandardizeConstraintNames_Click(object sender, RoutedEventArgs e)
		{
			// This will execute when the user presses the 'Standardize constraint names' button.
			var connFactory = new SqlConnectionFactory(this.SelectedConnectionData, (string)lbDatabaseList.SelectedItem);
			var standardizationWindow = new StandardizationWindow(connFactory) { Owner = this, ShowInTaskbar = false };
			standardizationWindow.ShowDialog();
		}
		
		private void btnShowStatistics_Click(object sender, RoutedEventArgs e)
		{
			// This method will be executed when the user presses the 'Show database statistics' button.
			var connFactory = new SqlConnectionFactory(this.SelectedConnectionData, (string)lbDatabaseList.SelectedItem);
			var statisticsWindow = new DatabaseStatisticsWindow(connFactory) { Owner = this, ShowInTaskbar = false };
			statisticsWindow.ShowDialog();
		}

		private void hlHomepage_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				// Navigate to the URL which label is specified.
				Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				// A failure to start the browser is reported to the user rather than closing the
				// application.
				MessageBox.Show($"Could not open a web browser. {ex.Message}");
			}
			// Marking the event handled stops the Hyperlink from trying to navigate on its own.
			e.Handled = true;
		}
		#endregion
	}
}
