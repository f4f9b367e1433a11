/*
 * A license parsed from JSON. The id key is required, and Value throws if it is missing; a Store
 * is built only when a store object is present.
 */
using WelbeBex.Xplat;

namespace tordaVel.Models
{
	public class License
	{
		internal License(JSONObject data)
		{
			ID = data.GetInt("id").Value;
			DisplayName = data.GetString("displayName");
			var store = data.GetObject("store");
			if (store != null)
				Store = new Store(store);
		}

		public int ID
		{
			get;
			private set;
		}

		public string DisplayName
		{
			get;
			private set;
		}

		public Store Store
		{
			get;
			private set;
		}

	}
}
