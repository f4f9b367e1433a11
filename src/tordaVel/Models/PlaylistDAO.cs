using SQLite;

namespace tordaVel.Models
{
	/// <summary>
	/// Database row for one playlist; Key is the primary key and Source holds a MediaSource value.
	/// </summary>
	public class PlaylistDAO
	{
		public PlaylistDAO()
		{
		}

		[PrimaryKey]
		public string Key
		{
			get;
			set;
		}

		public int Source
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public bool IsAggregate
		{
			get;
			set;
		}

		public int SortOrder
		{
			get;
			set;
		}
	}
}
