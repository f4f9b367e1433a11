/*
 * Text and thumbnail-presence data an item exposes so it can be listed in search results.
 */
namespace tordaVel.Models
{
	public interface ISearchable
	{
		string Title { get; }
		string Description { get; }
		bool HasThumbnail { get; }
	}
}
