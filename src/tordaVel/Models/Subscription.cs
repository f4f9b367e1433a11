using System.Collections.Generic;
using WelbeBex.Xplat;

namespace tordaVel.Models
{
	/// <summary>
	/// The user's subscription, from the "subscription" JSON of the user.
	/// </summary>
	public class Subscription
	{
		internal Subscription(JSONObject data)
		{
			PlaylistCategories = new List<string>(data.GetArrayOfStrings("playlistCategories"));
		}

		public List<string> PlaylistCategories
		{
			get;
			private set;
		}
	}
}
