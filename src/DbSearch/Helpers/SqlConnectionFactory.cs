/*
 * Builds and opens SQL Server connections from a private copy of the given connection data,
 * optionally naming a database; each GetSqlConnection call returns a new open connection the
 * caller must dispose.
 */
using DbSearch.Models;
using System.Data.SqlClient;

namespace DbSearch.Helpers
{
	public class SqlConnectionFactory
	{
		#region Properties
		public ConnectionData ConnectionData { get; set; }
		public string InitialCatalog { get; set; }
		#endregion

		#region Constructors
		public SqlConnectionFactory(ConnectionData connectionData)
		{
			ConnectionData = (ConnectionData) connectionData.Clone();
		}

		public SqlConnectionFactory(ConnectionData connectionData, string initialCatalog) : this(connectionData)
		{
			InitialCatalog = initialCatalog;
		}
		#endregion

		#region Methods
		public SqlConnection GetSqlConnection()
		{
			// No UserID means Windows authentication; with one, SQL login credentials are set
			// below.
			var builder = new SqlConnectionStringBuilder
			{
				DataSource = ConnectionData.DataSource ?? "",
				IntegratedSecurity = string.IsNullOrEmpty(ConnectionData.UserID)
			};
			if (!string.IsNullOrEmpty(InitialCatalog))
			{
				builder.InitialCatalog = InitialCatalog;
			}
			if (!string.IsNullOrEmpty(ConnectionData.UserID))
			{
				builder.UserID = ConnectionData.UserID;
				builder.Password = ConnectionData.Password ?? "";
			}
			var conn = new SqlConnection(builder.ConnectionString);
			try
			{
				conn.Open();
			}
			catch
			{
				// Dispose before rethrowing, since the caller gets no connection to clean up.
				conn.Dispose();
				throw;
			}

			return conn;
		}
		#endregion
	}
}
