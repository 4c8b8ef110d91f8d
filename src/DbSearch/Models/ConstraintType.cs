/*
 * Enumerates five SQL Server constraint kinds, from primary key to check.
 */
namespace DbSearch.Models
{
	public enum ConstraintType
	{
		PrimaryKey, ForeignKey, Unique, Default, Check
	}
}
