/*
 * Lists the browseable playlists, refreshes whenever the playlist manager reports a change, and
 * lets the user reorder, create or open playlists. A header button prompts for a name, saves a new
 * empty custom playlist under a fresh GUID key and opens a modal editor for it. Tapping Play All
 * or an aggregate subscription starts or resumes playback and shows the player; any other playlist
 * opens its detail view. Moving a row renumbers SortOrder across the whole list and saves it.
 */
using tordaVel.Models;
using tordaVel.UI.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeBex.Icons;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;

namespace tordaVel.UI.Controllers
{
    public partial class PlaylistListController : ListController<IPlaylist>, ISortableListController
    {
        /// <summary>
        /// Accessory shown on rows that play directly instead of opening a detail view.
        /// </summary>
        private readonly Image playDisclosureImage = Icon.Image("play", 15, BrandColour.Pink);

        /// <summary>
        /// While this is true, tapping a row does nothing.
        /// </summary>
        private bool inEditMode = false;

        private ListHeaderButton addPlaylistButton;

        private void BindNativeListViewRow(IPlaylist playlist, ListViewRow row)
        {
        }

        /// <summary>
        /// The result handler is called only when a name is confirmed; cancelling creates no
        /// playlist.
        /// </summary>
        private void PromptForPlaylistName(Action<string> resultHandler)
        {
            this.PromptForText(Strings.PlaylistNamePromptTitle, "", resultHandler);
        }

        /// <summary>
        /// Opens the add-songs window over the playlist; its changes are saved when it closes.
        /// </summary>
        private void PresentAddSongsController(DynamicPlaylist playlist)
        {
            var controller = new PlaylistEditController(playlist)
            {
                Owner = System.Windows.Window.GetWindow(this)
            };
            // ShowDialog blocks until the window closes, so Finalise runs only after editing ends.
            controller.ShowDialog();
            controller.Finalise();
        }

        #region ListController

        public PlaylistListController()
        {
            Title = Strings.AllPlaylistsControllerTitle;
        }

        public override void ViewDidLoadShared()
        {
            base.ViewDidLoadShared();

            // Subscribed on load and removed on unload, so an unloaded controller does not rebind.
            PlaylistManager.Instance.PlaylistsChanged += OnPlaylistsChanged;
        }

        public override void ViewDidUnloadShared()
        {
            PlaylistManager.Instance.PlaylistsChanged -= OnPlaylistsChanged;

            base.ViewDidUnloadShared();
        }

        public override bool IsSearchable => true;

        protected override string NoDataText => Strings.NoPlaylistsLabel;
        protected override IView ListHeaderAccessoryView
        {
            get
            {
                // Built once per controller and kept across unloads; its handler opens the
                // new-playlist flow.
                if (addPlaylistButton == null)
                {
                    addPlaylistButton = this.CreateView<ListHeaderButton>(view =>
                    {
                        view.TextLabel.Text = Strings.AddPlaylistButtonTitle;
                        view.IconView.Image = Icon.Image("plus", 20, Colour.White);
                        view.Actioned += () =>
                        {
                            PresentAddPlaylist();
                        };
                    });
                }
                return addPlaylistButton;
            }
        }

        #endregion
        #region PlaylistListController

        private void OnPlaylistsChanged(object sender, PlaylistManager.PlaylistsChangedEventArgs e)
        {
            // Rebinds on every change event, without comparing the old and new lists.
            Async.DoOnMain(() => BindData());
        }

        protected override async Task<List<IPlaylist>> LoadData()
        {
            // Reads the property on a worker thread, so the UI thread is not held during the read.
            return await Task.Run(() => PlaylistManager.Instance.BrowseablePlaylists);
        }

        private void PresentAddPlaylist()
        {
            PromptForPlaylistName(playlistTitle =>
            {
                DismissKeyboard();
                // A blank or whitespace-only name becomes the untitled name instead of being
                // rejected.
                if (string.IsNullOrWhiteSpace(playlistTitle))
                {
                    playlistTitle = Strings.UntitledPlaylistName;
                }

                var newPlaylist = new CustomPlaylist(Guid.NewGuid().ToString(),
                                                     playlistTitle,
                                                     new List<ISong>());
                // The playlist is saved before the editor opens, so it exists even if no songs are
                // added.
                PlaylistManager.Instance.SavePlaylist(newPlaylist);

                PresentAddSongsController(newPlaylist);
            });
        }
        public override int GetRowCount(int section)
        {
            // There is only one section: every row maps straight to Data by row index.
            return Data.Count;
        }
        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var playlist = Data[rowPath.Row];
            row.TextLabel.Text = playlist.Name;

            var accessoryView = row.AccessoryView as IImageView;

            // This is the same test as in OnRowActioned, so the play icon marks exactly the rows
            // that start playback when tapped.
            if (playlist is PlayAllPlaylist ||
                (playlist is SubscriptionPlaylist subscriptionPlaylist && subscriptionPlaylist.IsAggregate))
            {
                accessoryView.Image = playDisclosureImage;
            }
            else
            {
                accessoryView.Image = tordaVel.UI.Views.ListViewRow.DefaultDisclosureImage;
            }

            BindNativeListViewRow(playlist, (ListViewRow)row);
        }
        /// <summary>
        /// Moves the playlist within the list and saves every playlist's new position.
        /// </summary>
        public void RowMoved(RowPath fromPath, RowPath toPath)
        {
            // Removes the playlist, then inserts it at the target index. For example, moving row 0
            // to row 2 in A, B, C gives B, C, A with SortOrder 0, 1, 2.
            var playlist = Data[fromPath.Row];
            Data.RemoveAt(fromPath.Row);
            Data.Insert(toPath.Row, playlist);

            for (var i = 0; i < Data.Count; i++)
            {
                Data[i].SortOrder = i;
            }
            // All playlists are saved, not just the moved one, because every index after the move
            // point can shift.
            PlaylistManager.Instance.SaveSortOrder(Data);
        }
        public override void OnRowActioned(RowPath rowPath)
        {
            if (inEditMode) return;

            var pl = Data[rowPath.Row];
            if (pl is PlayAllPlaylist || (pl is SubscriptionPlaylist spl && spl.IsAggregate))
            {
                // Playback is restarted unless Play All is tapped while Play All (key
                // "PlayAllPlaylist") is already playing; then the player opens on what is playing.
                if (!(pl is PlayAllPlaylist && PlaybackManager.Instance.CurrentPlaylist?.Key == "PlayAllPlaylist" && PlaybackManager.Instance.IsPlaying))
                {
                    // Either "Play All" or an aggregate station
                    var plist = new NowPlayingPlaylist(pl.Name,
                                                       pl.Items,
                                                       Settings.RepeatEnabled,
                                                       true,
                                                       pl is PlayAllPlaylist);
                    PlaybackManager.Instance.PlayPlaylist(plist, null);
                }
                // The player is shown in both cases, whether playback was restarted or left
                // running.
                NavigationController.PushPlaybackController(true);
            }
            else
            {
                // Any other playlist opens its detail controller instead of playing.
                NavigationController.PushViewController(new PlaylistDetailController(pl), true);
            }
        }
        #endregion
    }
}
