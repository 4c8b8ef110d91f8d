/*
 * Holds one column's schema, table, name and type as settable properties.
 */
namespace DbSearch.Models
{
	public class DbColumn
	{
		public string SchemaName { get; set; }
		public string TableName { get; set; }
		public string ColumnName { get; set; }
		public ColumnDataType ColumnDataType { get; set; }
	}
}
