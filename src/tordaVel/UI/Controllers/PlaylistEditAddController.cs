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

        /// <summary>
        /// The playlist being edited, taken from the PlaylistEditController window this screen sits
        /// in; it is set when the screen loads, before its data loads.
        /// </summary>
        protected DynamicPlaylist Playlist { get; private set; }

        public override void ViewDidLoadShared()
        {
            Playlist = (System.Windows.Window.GetWindow(this) as PlaylistEditController)?.Playlist;

            base.ViewDidLoadShared();
        }
    }
}
