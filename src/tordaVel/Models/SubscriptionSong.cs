namespace tordaVel.Models
{
	/// <summary>
	/// A downloaded subscription song, played from its file in the documents folder.
	/// </summary>
	public class SubscriptionSong : BaseSubscriptionSong, ISearchable
	{
		public SubscriptionSong(AudioMediaDAO record)
			: base(record)
		{
		}

		public override bool IsPlayable
		{
			get { return true; }
		}

		#region ISearchable

		string ISearchable.Description
		{
			get { return Artist; }
		}

		bool ISearchable.HasThumbnail
		{
			get { return true; }
		}

		#endregion
	}
}
