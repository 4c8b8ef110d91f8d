/*
 * Checks that SqlConnectionFactory fails only when a connection is requested: construction must
 * succeed, and GetSqlConnection must throw SqlException for a local data source on port 1.
 */
using System.Data.SqlClient;
using DbSearch.Helpers;
using DbSearch.Models;
using Xunit;

namespace DbSearch.Tests
{
	public class SqlConnectionFactoryTests
	{
		[Fact]
		public void GetSqlConnection_WithoutServer_ThrowsSqlException()
		{
			// DataSourceSelectionWindow's connection check rests on this throw.
			var connectionData = new ConnectionData { DataSource = "127.0.0.1,1", UserID = "sa", Password = "secret" };
			var factory = new SqlConnectionFactory(connectionData, "master");

			Assert.Throws<SqlException>(() => factory.GetSqlConnection());
		}
	}
}
