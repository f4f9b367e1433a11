using WelbeBex.Xplat;

namespace tordaVel.Models
{
	/// <summary>
	/// A subscription advertisement from the playlist JSON or a database record, not yet
	/// downloaded.
	/// </summary>
	public class UndownloadedSubscriptionAdvertisement : BaseSubscriptionAudioMedia, IUndownloadedSubscriptionAudioMedia
	{
		public UndownloadedSubscriptionAdvertisement(JSONObject json)
			: base(json)
		{
		}

		public UndownloadedSubscriptionAdvertisement(AudioMediaDAO record)
			: base(record)
		{
		}

		public override bool IsAdvertisement
		{
			get { return true; }
		}
	}
}
