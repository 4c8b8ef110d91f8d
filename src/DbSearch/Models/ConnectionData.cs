/*
 * Holds a server name and optional SQL login; Clone returns a shallow member-wise copy.
 */
using System;

namespace DbSearch.Models
{
	public class ConnectionData : ICloneable
	{
		public string DataSource { get; set; }
		public string UserID { get; set; }
		public string Password { get; set; }

		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
