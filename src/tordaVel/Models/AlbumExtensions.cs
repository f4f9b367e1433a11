using System.Linq;
using tordaVel.UI;
using WelbeBex.Xplat.UI;

namespace tordaVel.Models
{
	public static class AlbumExtensions
	{
		/// <summary>
		/// Album artwork is taken from the first song; an album with no songs passes null media.
		/// </summary>
		public static void GetArtwork(this Album album, int squareSize, bool allowMemoryCaching, CacheResultHandler<Image> handler)
		{
			var media = album.Songs.FirstOrDefault();
			Artwork.Get(media, squareSize, allowMemoryCaching, handler);
		}
	}
}
