using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using tordaVel.Models;
using WelbeBex.Xplat.UI;

namespace tordaVel.UI.Controllers
{
    /// <summary>
    /// Results of a search over the downloaded library, in sections for playlists, artists, albums
    /// and songs. It sits over the list screen whose search field presents it; a tap closes the
    /// search and opens or plays the result as the list screens do.
    /// </summary>
    public class SearchController : ListController<ISearchable>
    {
        /// <summary>
        /// Only sections with results, in the order shown.
        /// </summary>
        List<KeyValuePair<string, List<ISearchable>>> sections = new List<KeyValuePair<string, List<ISearchable>>>();

        /// <summary>
        /// The latest text searched for; a search that ends after a newer one started is dropped.
        /// </summary>
        string query;

        /// <summary>
        /// Results open in the given navigation controller; null means that of the list screen the
        /// search sits on.
        /// </summary>
        public SearchController(NavigationController navigationController)
        {
            NavigationController = navigationController;
        }

        /// <summary>
        /// Without a background of its own the dimmed list shows around the results, and a click
        /// beside them reaches the search mask, which closes the search.
        /// </summary>
        public override void ViewDidLoadShared()
        {
            base.ViewDidLoadShared();

            Background = null;
            View.AsNative<Panel>().Background = null;
        }

        /// <summary>
        /// A click on the results stops here, so that the search mask doesn't close the search
        /// before the row acts on the button's release.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            e.Handled = true;
        }

        public async void Search(string text)
        {
            query = text;

            var found = new List<KeyValuePair<string, List<ISearchable>>>();
            if (!string.IsNullOrWhiteSpace(text))
            {
                found = await Task.Run(() => new List<KeyValuePair<string, List<ISearchable>>>
                {
                    new KeyValuePair<string, List<ISearchable>>(Strings.MenuPlaylists, DatabaseManager.Instance.SearchPlaylists(text)),
                    new KeyValuePair<string, List<ISearchable>>(Strings.MenuArtists, DatabaseManager.Instance.SearchArtists(text)),
                    new KeyValuePair<string, List<ISearchable>>(Strings.MenuAlbums, DatabaseManager.Instance.SearchAlbums(text)),
                    new KeyValuePair<string, List<ISearchable>>(Strings.MenuSongs, DatabaseManager.Instance.SearchSongs(text)),
                });
            }
            if (query != text)
                return;

            sections = found.Where(section => section.Value.Count > 0).ToList();

            // Before the view has loaded, its first load shows these results.
            if (ListView != null)
            {
                await BindData();
            }
        }

        /// <summary>
        /// No search text gives no data, which hides both the list and the no-results label.
        /// </summary>
        protected override async Task<List<ISearchable>> LoadData()
        {
            if (string.IsNullOrWhiteSpace(query))
                return null;
            return sections.SelectMany(section => section.Value).ToList();
        }

        protected override string NoDataText => Strings.NoSearchResultsLabel;

        protected override string GetTitleForSection(int section)
        {
            return sections[section].Key;
        }

        public override int GetSectionCount()
        {
            return sections.Count;
        }

        public override int GetSectionHeaderHeight(int section)
        {
            return 30;
        }

        public override int GetRowCount(int section)
        {
            return sections[section].Value.Count;
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var item = sections[rowPath.Section].Value[rowPath.Row];
            row.TextLabel.Text = item.Title;
            row.DetailTextLabel.Text = item.Description;

            row.ImageView.Image = null;
            if (item.HasThumbnail)
            {
                // Thumbnails are asked for in physical pixels, as the album list does.
                item.GetThumbnail((int)(GetRowHeight(rowPath) * Host.ScreenDensity), (image, source) =>
                {
                    row.ImageView.Image = image;
                });
            }
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            var item = sections[rowPath.Section].Value[rowPath.Row];

            // The list screen is found before the search closes, as closing takes this view out
            // of it.
            DependencyObject listScreen = VisualTreeHelper.GetParent(this);
            while (listScreen != null && !(listScreen is IListController))
            {
                listScreen = VisualTreeHelper.GetParent(listScreen);
            }
            var navigationController = NavigationController ?? (listScreen as ViewController)?.NavigationController;
            (listScreen as IListController)?.DismissSearch(null);

            if (item is IPlaylist playlist)
            {
                navigationController.PushViewController(new PlaylistDetailController(playlist), true);
            }
            else if (item is Artist artist)
            {
                // As on the artist list: no albums plays the artist's songs, one album opens it,
                // several open the album list.
                var albums = DatabaseManager.Instance.SelectAlbumsForArtists(new[] { artist });
                if (albums.Count == 0)
                {
                    var songs = DatabaseManager.Instance.SelectSongs(artist.Name, null, null);
                    PlaybackManager.Instance.PlayPlaylist(new NowPlayingPlaylist(artist.Name, songs), null);
                    navigationController.PushPlaybackController(true);
                }
                else if (albums.Count == 1)
                {
                    navigationController.PushViewController(new AlbumDetailController(artist.Name, albums.First()), true);
                }
                else
                {
                    navigationController.PushViewController(new AlbumListController(artist.Name, albums), true);
                }
            }
            else if (item is Album album)
            {
                navigationController.PushViewController(new AlbumDetailController(album.Artist, album), true);
            }
            else if (item is ISong song)
            {
                // The song results are queued, starting at the tapped song.
                var songs = sections[rowPath.Section].Value.OfType<ISong>().ToList();
                PlaybackManager.Instance.PlayPlaylist(new NowPlayingPlaylist(sections[rowPath.Section].Key, songs), song);
                navigationController.PushPlaybackController(true);
            }
        }
    }
}
