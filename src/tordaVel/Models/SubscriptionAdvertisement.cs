namespace tordaVel.Models
{
	/// <summary>
	/// A downloaded subscription advertisement, played from its file in the documents folder.
	/// </summary>
	public class SubscriptionAdvertisement : BaseSubscriptionAudioMedia
	{
		public SubscriptionAdvertisement(AudioMediaDAO record)
			: base(record)
		{
		}

		public override bool IsAdvertisement
		{
			get { return true; }
		}

		public override bool IsPlayable
		{
			get { return true; }
		}
	}
}
