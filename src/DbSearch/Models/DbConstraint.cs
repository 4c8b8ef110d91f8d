namespace DbSearch.Models
{
	/// <summary>
	/// Represents a record of table's CONSTRAINT_COLUMN_USAGE view.
	/// </summary>
	public class DbConstraint : DbColumn
	{
		#region Properties
		public string ConstraintName { get; set; }
		public ConstraintType ConstraintType { get; set; }
		#endregion
	}
}
