using WelbeBex.Xplat;

namespace tordaVel.Models
{
	/// <summary>
	/// The store a licence is bound to, from the licence's "store" JSON.
	/// </summary>
	public class Store
	{
		internal Store(JSONObject data)
		{
			// A missing switch leaves the jukebox off.
			JukeboxEnabled = data.GetBool("jukeboxEnabled") ?? false;
		}

		public bool JukeboxEnabled
		{
			get;
			private set;
		}
	}
}
