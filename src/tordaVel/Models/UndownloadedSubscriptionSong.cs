using WelbeBex.Xplat;

namespace tordaVel.Models
{
	/// <summary>
	/// A subscription song from the playlist JSON or a database record, not yet downloaded.
	/// </summary>
	public class UndownloadedSubscriptionSong : BaseSubscriptionSong, IUndownloadedSubscriptionAudioMedia
	{
		public UndownloadedSubscriptionSong(JSONObject json)
			: base(json)
		{
		}

		public UndownloadedSubscriptionSong(AudioMediaDAO record)
			: base(record)
		{
		}
	}
}
