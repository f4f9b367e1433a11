using tordaVel.Models;

namespace tordaVel.UI.Controllers
{
    public abstract partial class PlaylistEditAddController<T> : ListController<T>
    {
        /// <summary>
        /// Shared base for the screens that add songs to the playlist being edited.
        /// </summary>
        protected PlaylistEditAddController()
        {
        }
    }
}
