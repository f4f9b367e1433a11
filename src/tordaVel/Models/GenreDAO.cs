/*
 * A SQLite row for a genre, keyed by its integer ID.
 */
using SQLite;

namespace tordaVel.Models
{
	public class GenreDAO
	{
		public GenreDAO()
		{
		}

		[PrimaryKey]
		public int ID { get; set; }
		public string Name { get; set; }
	}
}
