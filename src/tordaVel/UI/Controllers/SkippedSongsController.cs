using tordaVel.Models;

namespace tordaVel.UI.Controllers
{
    public class SkippedSongsController : PlaylistDetailController
    {
        /// <summary>
        /// Shows the single shared skipped playlist.
        /// </summary>
        public SkippedSongsController() : base(SkippedPlaylist.Instance)
        {
        }
    }
}
