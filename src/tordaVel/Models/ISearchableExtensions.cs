/*
 * Gets a thumbnail for a searchable item. Audio media and albums fetch artwork with memory caching
 * allowed, and anything else gets a null image marked as uncached.
 */
namespace tordaVel.Models
{
	using UI;
	using WelbeBex.Xplat.UI;

	public static class ISearchableExtensions
	{
		public static void GetThumbnail(this ISearchable model, int size, CacheResultHandler<Image> handler)
		{
			if (model is IAudioMedia)
			{
				((IAudioMedia)model).GetArtwork(size, true, handler);
			}
			else if (model is Album)
			{
				((Album)model).GetArtwork(size, true, handler);
			}
			else
			{
				handler?.Invoke(null, CacheSource.Uncached);
			}
		}
	}
}
