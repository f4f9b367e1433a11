using System.Net.Http;
using System.Net.Http.Headers;

using WelbeBex.Xplat.UI;

using System.Windows;
using System.Windows.Controls;
using WelbeBex.Xplat.UI.WPF;
using tordaVel.Models;
using WelbeBex.Icons;
using tordaVel.UI;
using System.Runtime.CompilerServices;
using MahApps.Metro.Controls;

namespace tordaVel.UI.Controllers
{
    /// <summary>
    /// Holds the dynamic playlist being edited.
    /// </summary>
    public class PlaylistEditController : WindowController
    {
        public DynamicPlaylist Playlist { get; private set; }

        public PlaylistEditController(DynamicPlaylist playlist)
        {
            Playlist = playlist;
        }

        /// <summary>
        /// The add screens run in their own navigation stack, rooted at the song list; they reach
        /// Playlist through this window.
        /// </summary>
        public override void ViewDidLoadNative()
        {
            base.ViewDidLoadNative();

            View.AsNative<XContainerView>().Children.Add(new NavigationController(new PlaylistEditAddSongsController()));
        }

        /// <summary>
        /// Applies the pending edits to the playlist; Playlist must be set first.
        /// </summary>
        public void Finalise()
        {
            Playlist.FinaliseChanges();
        }
    }
}
