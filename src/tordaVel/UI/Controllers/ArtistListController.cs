/*
 * Shows artists in sections keyed by one heading character, for the whole library, a given artist
 * list, or a genre's artists. LoadData runs on a worker thread and fills the artist list (whole
 * library only) and the album list that row taps use later. ArtistGroups builds the sections
 * lazily on first read and caches them. Section and row methods index that grouping by position.
 * Tapping an artist plays their songs, opens their single album, or lists their albums, depending
 * on how many loaded albums name them.
 */
using tordaVel.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Controllers
{
    public class ArtistListController : ListController<Artist>
    {
        /// <summary>
        /// True only when built with neither artists nor genre; LoadData then fetches every artist
        /// from the database.
        /// </summary>
        readonly bool isAllArtists;

        List<Artist> artists;

        /// <summary>
        /// Lazily built grouping, null until first read. Nothing in this class resets it, so
        /// changes to artists after it is built do not show.
        /// </summary>
        OrderedDictionary<char, List<Artist>> artistGroups;

        Genre genre;

        /// <summary>
        /// Filled by LoadData; used to route row taps and by the all-albums button.
        /// </summary>
        List<Album> albums;

        Views.ListHeaderButton allAlbumsButton;

        OrderedDictionary<char, List<Artist>> ArtistGroups
        {
            get
            {
                if (artistGroups == null)
                {
                    // Sorts the list in place, including a list handed to the constructor. Sorting
                    // first puts each group's artists in order, and adds groups in the order their
                    // key is first met.
                    artists.Sort();
                    artistGroups = new OrderedDictionary<char, List<Artist>>();
                    // Artists whose name equals the missing-metadata placeholder get no row.
                    foreach (var artist in artists.Filter((a) => a.Name != Strings.MissingMetadataString))
                    {
                        List<Artist> artistGroup;
                        // Artists that yield the same character share one section.
                        var key = artist.ComparableString.ComparableChar();
                        if (!artistGroups.TryGetValue(key, out artistGroup))
                        {
                            artistGroup = new List<Artist>();
                            artistGroups[key] = artistGroup;
                        }
                        artistGroup.Add(artist);
                    }
                }
                return artistGroups;
            }
        }

        public override bool IsSearchable => true;

        protected override IView ListHeaderAccessoryView
        {
            get
            {
                if (allAlbumsButton == null)
                {
                    // Built once and reused, so the Actioned handler is attached only once.
                    allAlbumsButton = this.CreateView<Views.ListHeaderButton>(view =>
                    {
                        view.TextLabel.Text = Strings.ArtistListAllAlbumsButtonLabel;
                        view.IconView.Image = WelbeBex.Icons.Icon.Image("chevron-right", 20, Colour.White);
                        view.Actioned += OnAllAlbumsActivated;
                    });
                }
                return allAlbumsButton;
            }
        }

        public ArtistListController(List<Artist> artists = null, Genre genre = null)
        {
            Title = Strings.ArtistListControllerTitle;

            isAllArtists = artists == null && genre == null;
            this.artists = artists;
            this.genre = genre;
        }

        protected override async Task<List<Artist>> LoadData()
        {
            return await Task.Run(() =>
            {
                // With a genre, the artist list is the one passed in; only the albums come from
                // the genre.
                if (genre != null) albums = genre.GetAlbums();
                else
                {
                    if (isAllArtists)
                    {
                        artists = DatabaseManager.Instance.SelectAllArtists();
                    }
                    // For a given artist list without a genre, albums are looked up for just those
                    // artists.
                    albums = DatabaseManager.Instance.SelectAlbumsForArtists(artists);
                }
                return artists;
            });
        }

        protected override string GetTitleForSection(int section)
        {
            // The section title is the key as a one-character string, e.g. 'B' gives "B";
            // ElementAt walks the keys in insertion order.
            return new string(ArtistGroups.ElementAt(section).Key, 1);
        }

        void OnAllAlbumsActivated()
        {
            // Passes every loaded album and no artist name.
            var controller = new AlbumListController(null, albums);
            NavigationController.PushViewController(controller, true);
        }

        public override int GetSectionCount()
        {
            return ArtistGroups.Count();
        }

        public override int GetSectionHeaderHeight(int section)
        {
            return 30;
        }

        public override int GetRowCount(int section)
        {
            // Copies the values into a new list on each call so sections can be indexed by
            // position.
            return ArtistGroups.Values.ToList()[section].Count;
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var artist = ArtistGroups.Values.ToList()[rowPath.Section][rowPath.Row];
            row.TextLabel.Text = artist.Name;
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            var artist = ArtistGroups.Values.ToList()[rowPath.Section][rowPath.Row];
            var artistAlbums = new List<Album>();
            // Matches only when the album's Artist string equals the artist's name exactly.
            foreach (var album in albums)
            {
                if (album.Artist == artist.Name)
                {
                    artistAlbums.Add(album);
                }
            }

            // With no matching album, plays the artist's songs, passing the genre along, and opens
            // the playback screen.
            if (artistAlbums.Count == 0)
            {
                var songs = DatabaseManager.Instance.SelectSongs(artist.Name, null, genre);
                var playlist = new NowPlayingPlaylist(artist.Name, songs);
                PlaybackManager.Instance.PlayPlaylist(playlist, null);
                NavigationController.PushPlaybackController(true);
            }
            else
            {
                if (artistAlbums.Count == 1)
                {
                    var albumDetailController = new AlbumDetailController(artist.Name, artistAlbums.First(), genre);
                    NavigationController.PushViewController(albumDetailController, true);
                }
                else
                {
                    var albumListController = new AlbumListController(artist.Name, artistAlbums, genre);
                    NavigationController.PushViewController(albumListController, true);
                }
            }
        }
    }
}
