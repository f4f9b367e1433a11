using System.Net.Http;
using System.Net.Http.Headers;

using WelbeBex.Xplat.OS;
using WelbeBex.Xplat.UI;

using System.Windows;
using System.Windows.Controls;
using WelbeBex.Xplat.UI.WPF;
using tordaVel.Models;
using WelbeBex.Icons;
using tordaVel.UI;
using WelbeBex.Xplat.Networking;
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

        /// <summary>
        /// Applies the pending edits to the playlist; Playlist must be set first.
        /// </summary>
        public void Finalise()
        {
            Playlist.FinaliseChanges();
        }
    }
}
