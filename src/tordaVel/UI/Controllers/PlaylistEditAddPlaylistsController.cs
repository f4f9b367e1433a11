/*
 * Lists other playlists whose songs can be added to the playlist being edited, filtered on a
 * background task in LoadData. Choosing one opens the filtered song list with just the song items
 * of that playlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using tordaVel.Models;
using tordaVel.UI.Views;
using WelbeBex.Xplat.UI;

namespace tordaVel.UI.Controllers
{
    public class PlaylistEditAddPlaylistsController : PlaylistEditAddController<IPlaylist>
    {
        public PlaylistEditAddPlaylistsController()
        {
            Title = Strings.PlaylistEditAddPlaylistsControllerTitle;
        }

        protected override string NoDataText => Strings.NoPlaylistsLabel;

        protected override async Task<List<IPlaylist>> LoadData()
        {
            return await Task.Run(() =>
            {
                var playlists = new List<IPlaylist>(PlaylistManager.Instance.AllPlaylists);

                for (var i = 0; i < playlists.Count; i++)
                {
                    var playlist = playlists[i];
                    var shouldRemove = false;
                    // A playlist is dropped if it is the one being edited (same Key), one of the
                    // listed special playlist types, an aggregate subscription playlist, or a
                    // non-custom playlist with no items; custom playlists stay even when empty.
                    // Once shouldRemove is true, the later || checks are not evaluated.
                    shouldRemove = shouldRemove || playlist.Key == Playlist.Key;
                    shouldRemove = shouldRemove ||
                        playlist is PlayAllPlaylist ||
                        playlist is MusicLibrarySongsPlaylist ||
                        playlist is FavouritesPlaylist ||
                        playlist is SkippedPlaylist ||
                        playlist is AdvertisementsPlaylist;
                    shouldRemove = shouldRemove ||
                                   (playlist is SubscriptionPlaylist && ((SubscriptionPlaylist)playlist).IsAggregate);
                    shouldRemove = shouldRemove || !(playlist is CustomPlaylist) && !playlist.HasItems;
                    if (shouldRemove)
                    {
                        playlists.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the next playlist, now shifted into
                        // this index, from being skipped.
                        i--;
                    }
                }

                return playlists;
            });
        }

        public override int GetRowCount(int section)
        {
            return Data.Count;
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var song = Data[rowPath.Row];
            row.TextLabel.Text = song.Name;
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            // Items may hold things other than songs; only those that are ISong are kept and cast
            // for the song list.
            var controller = new PlaylistEditAddFilteredSongsController(
                Data[rowPath.Row].Items
                    .Filter(item => item is ISong)
                    .Map(item => (ISong)item)
                    .ToList());
            NavigationController.PushViewController(controller, true);
        }
    }
}
