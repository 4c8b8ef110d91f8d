/*
 * A named database object tagged as a schema, table or column.
 */
namespace DbSearch.Models
{
	public class DbObject
	{
		public string FullName { get; set; }
		public DbObjectType ObjectType { get; set; }
	}
}
