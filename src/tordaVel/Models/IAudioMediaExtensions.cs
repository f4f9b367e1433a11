/*
 * Gives any audio media a GetArtwork method that passes its arguments unchanged to Artwork.Get.
 */
using tordaVel.UI;
using WelbeBex.Xplat.UI;

namespace tordaVel.Models
{
	public static class IAudioMediaExtensions
	{
		public static void GetArtwork(this IAudioMedia audioMedia, int squareSize, bool allowMemoryCaching, CacheResultHandler<Image> handler)
		{
			Artwork.Get(audioMedia, squareSize, allowMemoryCaching, handler);
		}
	}
}
