/*
 * Playlist detail screen fixed to the single favourites playlist instance.
 */
using tordaVel.Models;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Controllers
{
    public class FavouriteSongsController : PlaylistDetailController
    {
        public FavouriteSongsController() : base(FavouritesPlaylist.Instance)
        {
        }
    }
}
