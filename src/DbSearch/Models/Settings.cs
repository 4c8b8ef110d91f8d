/*
 * Lazily created shared settings holding the search result limit, which starts at 100.
 */
namespace DbSearch.Models
{
	public class Settings
	{
		private static volatile Settings _instance;
		private static object _instanceLockObjet = new object();

		public static Settings Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_instanceLockObjet)
					{
						// Rechecked under the lock so concurrent first reads of Instance share one
						// object.
						if (_instance == null)
						{
							_instance = new Settings();
						}
					}
				}
				return _instance;
			}
		}

		public int SearchResultsLimit { get; set; }

		public Settings()
		{
			// Set the default value
			this.SearchResultsLimit = 100;
		}
	}
}
