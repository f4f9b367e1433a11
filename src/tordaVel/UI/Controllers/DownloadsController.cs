/*
 * Shows the playlists still waiting to download, and keeps that list and each row's progress
 * current while the view is loaded. Once the view has loaded, it subscribes to playlist-change and
 * download-progress events and starts downloading with a network check; unloading removes both
 * handlers. LoadData caches the database result. OnPlaylistsChanged replaces that cache only when
 * the list really differs, then rebinds on the main thread.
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
    public class DownloadsController : ListController<SubscriptionPlaylist>
    {
        /// <summary>
        /// Cache of the undownloaded playlists. LoadData fills it only while it is null, so later
        /// loads return the same list until OnPlaylistsChanged swaps in a new one.
        /// </summary>
        private List<SubscriptionPlaylist> undownloadedPlaylists;

        public DownloadsController() : base()
        {
            Title = Strings.DownloadsControllerTitle;
        }

        protected override string NoDataText => Strings.NoDownloadsLabel;
        public override void PostViewDidLoadShared()
        {
            base.PostViewDidLoadShared();

            PlaylistManager.Instance.PlaylistsChanged += OnPlaylistsChanged;
            DownloadManager.Instance.DownloadProgressChanged += OnDownloadProgressChanged;

            DownloadManager.Instance.StartWithNetworkCheck();
        }

        public override void ViewDidUnloadShared()
        {
            PlaylistManager.Instance.PlaylistsChanged -= OnPlaylistsChanged;
            DownloadManager.Instance.DownloadProgressChanged -= OnDownloadProgressChanged;

            base.ViewDidUnloadShared();
        }

        protected override async Task<List<SubscriptionPlaylist>> LoadData()
        {
            return await Task.Run(() =>
            {
                if (undownloadedPlaylists == null)
                {
                    undownloadedPlaylists = DatabaseManager.Instance.SelectUndownloadedPlaylists();
                }
                return undownloadedPlaylists;
            });
        }

        private void OnPlaylistsChanged(object sender, PlaylistManager.PlaylistsChangedEventArgs e)
        {
            var playlists = Data;
            if (playlists == null) return; // Not initialized yet

            var newPlaylists = DatabaseManager.Instance.SelectUndownloadedPlaylists();
            // The lists differ if their lengths differ or if any position holds a different key.
            // For example, the same three playlists in a new order count as a change, but
            // identical keys in identical order do not.
            bool shouldChange = playlists.Count != newPlaylists.Count;
            if (!shouldChange)
            {
                for (var i = 0; i < playlists.Count; i++)
                {
                    if (playlists[i].Key != newPlaylists[i].Key)
                    {
                        shouldChange = true;
                        break;
                    }
                }
            }

            if (shouldChange)
            {
                undownloadedPlaylists = newPlaylists;
                Async.DoOnMain(() => BindData());
            }
        }

        private void OnDownloadProgressChanged(object sender, DownloadManager.DownloadProgressEventArgs e)
        {
            // Only visible rows whose playlist key matches the event's playlist are updated, and
            // they are touched only inside DoOnMain.
            Async.DoOnMain(() =>
            {
                foreach (DownloadListViewRow row in ListView.VisibleRows)
                {
                    if (row.Playlist.Key == e.Playlist.Key)
                    {
                        row.BindProgress(e);
                    }
                }
            });
        }

        public override int GetRowHeight(RowPath rowPath) => 70;

        public override IListViewRow CreateRow(Type rowType)
            => this.CreateView<DownloadListViewRow>();

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            ((DownloadListViewRow)row).Playlist = Data[rowPath.Row];
        }
        public override void OnRowActioned(RowPath rowPath)
        { }
    }
}
