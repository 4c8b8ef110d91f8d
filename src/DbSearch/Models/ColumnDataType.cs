/*
 * Lists the SQL Server character and XML column types the program distinguishes.
 */
namespace DbSearch.Models
{
	public enum ColumnDataType
	{
		Char, NChar, VarChar, NVarChar, Text, NText, XML
	}
}
