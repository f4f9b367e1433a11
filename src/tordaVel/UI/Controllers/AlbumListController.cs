/*
 * Shows a searchable list of albums sorted by title and opens an album's detail screen when a row
 * is tapped. The albums are either the whole library or a list handed in by the caller. The
 * isAllAlbums flag picks the source: with it set, LoadData reads Album.GetAll(), and otherwise it
 * uses the stored list. A header button gathers the songs of every album in that source into a
 * song list screen. Rows show a transparent placeholder until their artwork loads.
 */
using tordaVel.Models;
using tordaVel.UI.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using WelbeBex.Icons;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Controllers
{
    public class AlbumListController : ListController<Album>
    {
        /// <summary>
        /// Set only by the parameterless constructor; the other constructor leaves it false, so the
        /// stored Albums list is used.
        /// </summary>
        private bool isAllAlbums;
        private ListHeaderButton allSongsButton;
        /// <summary>
        /// A transparent placeholder made at the height of the first bound row and reused for every
        /// row after it.
        /// </summary>
        private Image placeholderImage;

        public AlbumListController()
            : base()
        {
            this.isAllAlbums = true;
            this.Title = Strings.AlbumListControllerTitle;
        }

        public AlbumListController(string title, List<Album> albums, Genre genre = null)
        {
            this.Title = title ?? Strings.AlbumListControllerTitle;
            this.PersistData(albums, genre);
        }

        private List<Album> Albums { get; set; }

        private Genre Genre { get; set; }

        private void PersistData(List<Album> albums, Genre genre)
        {
            this.Albums = albums;
            this.Genre = genre;
        }

        public override bool IsSearchable
        {
            get
            {
                return true;
            }
        }

        protected override IView ListHeaderAccessoryView
        {
            get
            {
                if (this.allSongsButton == null)
                {
                    this.allSongsButton = this.CreateView<ListHeaderButton>(view =>
                    {
                        view.TextLabel.Text = Strings.AlbumListAllSongsButtonLabel;
                        view.IconView.Image = Icon.Image("chevron-right", 20, Colour.White);
                        view.Actioned += this.OnAllSongsActivated;
                    });
                }
                return this.allSongsButton;
            }
        }

        protected override async Task<List<Album>> LoadData()
        {
            return await Task.Run(() =>
            {
                List<Album> albums = this.isAllAlbums ? Album.GetAll() : this.Albums;
                // List.Sort works in place, so when a caller's list is used, that same list is
                // reordered by title.
                albums.Sort((x, y) => x.Title.NaturalCompareTo(y.Title));
                return albums;
            });
        }

        private void OnAllSongsActivated()
        {
            var songs = new List<ISong>();
            // Reads the same source as LoadData rather than Data and appends the songs album by
            // album.
            foreach (var album in this.isAllAlbums ? Album.GetAll() : this.Albums)
            {
                songs.AddRange(album.Songs);
            }
            var controller = new SongListController(songs);
            this.NavigationController.PushViewController(controller, true);
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            Album album = this.Data[rowPath.Row];

            row.ImageView.BackgroundColour = BrandColour.DarkGrey;
            row.TextLabel.Text = album.Title;
            row.DetailTextLabel.Text = album.Artist;

            int rowHeight = GetRowHeight(rowPath);
            // The placeholder keeps the image slot filled while the real artwork loads.
            row.ImageView.Image = this.placeholderImage ?? (this.placeholderImage = Image.FromColour(Colour.Transparent, rowHeight, rowHeight, Host.ScreenDensity));
            BindResultImage(album, row, rowHeight);
        }

        private void BindResultImage(Album album, IListViewRow row, int height)
        {
            row.ImageView.AsNative<XImageView>(view =>
            {
                // Artwork is requested in device pixels, so a 60-unit row at density 2 asks for
                // 120.
                int normalisedHeight = (int)(height * Host.ScreenDensity);

                // Hidden until artwork arrives, so a reused row never flashes the previous album's
                // image.
                view.Opacity = 0;

                // The list view reuses rows: artwork that arrives after the row was bound to
                // another album is dropped.
                view.Tag = album;

                album.GetArtwork(normalisedHeight, true, (image, source) =>
                {
                    if (view.Tag != album)
                        return;

                    view.Image = image;

                    // Artwork already held in memory appears at once, and artwork from any other
                    // source fades in over 500 ms.
                    if (source == CacheSource.Memory)
                    {
                        view.Opacity = 1;
                    }
                    else
                    {
                        view.BeginAnimation(UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation() { To = 1, Duration = TimeSpan.FromMilliseconds(500) });
                    }
                });
            });
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            Album album = this.Data[rowPath.Row];

            // The detail screen takes the album's artist as its title, and this list's genre is
            // passed on.
            this.NavigationController.PushViewController(new AlbumDetailController(album.Artist, album, this.Genre), true);
        }
    }
}
