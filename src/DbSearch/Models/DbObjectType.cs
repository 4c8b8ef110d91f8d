/*
 * Distinguishes the three object levels a DbObject can describe.
 */
namespace DbSearch.Models
{
	public enum DbObjectType
	{
		Schema, Table, Column
	}
}
