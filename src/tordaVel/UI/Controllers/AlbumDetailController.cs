/*
 * Lists one album's songs under a header that shows cover art, artist, title and a summary line,
 * and starts playback from a tapped song. The album passed to the constructor is the only source.
 * LoadData returns its song list, the header reads its fields, and OnRowActioned builds the
 * playlist from that list, so a row index picks a song directly. The header is built on first
 * request and cached. Tapping a row plays the album from that song and opens the playback screen.
 */
using tordaVel.Models;
using tordaVel.UI.Views;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using WLabel = tordaVel.UI.Views.Label;
using Grid = System.Windows.Controls.Grid;
using XColumnDefinition = System.Windows.Controls.ColumnDefinition;
using XRowDefinition = System.Windows.Controls.RowDefinition;

namespace tordaVel.UI.Controllers
{
    public class AlbumDetailController : ListController<ISong>
    {
        /// <summary>
        /// Cached header; it is built on the first read of ListHeaderAccessoryView and returned as
        /// it is after that.
        /// </summary>
        private IView albumInfoView;

        public AlbumDetailController(string title, Album album, Genre genre = null)
            : base()
        {
            this.Title = title;
            this.PersistData(album, genre);
        }

        private Album Album { get; set; }

        private Genre Genre { get; set; }

        private void PersistData(Album album, Genre genre)
        {
            this.Album = album;
            this.Genre = genre;
        }

        protected override async Task<List<ISong>> LoadData()
        {
            // Hands back the album's own song list through the thread pool, so Data lists the
            // songs in the album's order.
            return await Task.Run(() => this.Album.Songs);
        }

        protected override IView ListHeaderAccessoryView
        {
            get
            {
                if (this.albumInfoView == null)
                {
                    // Edge length of the cover art in units; CreateNativeAlbumInfoView also
                    // derives the header height from it.
                    int coverArtSize = 68;

                    var coverArtView = this.CreateView<IImageView>(view =>
                    {
                        // The callback sets the image whenever artwork arrives, which may be after
                        // the header is already shown.
                        this.Album.GetArtwork(coverArtSize, false, (image, source) =>
                        {
                            view.Image = image;
                        });
                    });

                    var artistLabel = this.CreateView<WLabel>(view =>
                    {
                        view.Font = BrandFont.ProximaNovaBold(14);
                        view.TextColour = BrandColour.LightText;
                        view.Text = this.Album.Artist;
                    });

                    var titleLabel = this.CreateView<WLabel>(view =>
                    {
                        view.Font = BrandFont.ProximaNovaRegular(16);
                        view.MaximumLines = 2;
                        view.TextColour = Colour.White;
                        view.Text = this.Album.Title;
                    });

                    var metadataLabel = this.CreateView<WLabel>(view =>
                    {
                        view.Font = BrandFont.ProximaNovaBold(10);
                        view.MaximumLines = 2;
                        view.TextColour = BrandColour.LightText;

                        var metadata = new StringBuilder();

                        // A year of 0 leaves out the release line, so the summary starts with the
                        // song count.
                        if (this.Album.Year != 0)
                        {
                            metadata.AppendLine(String.Format("Released {0}", this.Album.Year));
                        }

                        // Example: year 1999 and 12 songs totalling 46 min 40 s give "Released
                        // 1999", a line break, then "12 songs, 47 minutes"; a single song reads "1
                        // song".
                        metadata.Append(String.Format("{0} song{1}", this.Album.Songs.Count, this.Album.Songs.Count == 1 ? "" : "s"));

                        TimeSpan totalDuration = TimeSpan.Zero;

                        foreach (var song in this.Album.Songs)
                        {
                            totalDuration += song.Duration;
                        }

                        // Skipped when the songs add up to no time, so the text ends after the
                        // song count.
                        if (totalDuration > TimeSpan.Zero)
                        {
                            // Math.Round rounds halves to even by default, so a total of 2.5
                            // minutes shows as 2 and 3.5 as 4.
                            var minutes = (int)Math.Round(totalDuration.TotalMinutes);
                            metadata.Append(String.Format(", {0} minute{1}", minutes, minutes == 1 ? "" : "s"));
                        }

                        view.Text = metadata.ToString();
                    });

                    this.albumInfoView = CreateNativeAlbumInfoView(coverArtView, coverArtSize, artistLabel, titleLabel, metadataLabel);
                }
                return this.albumInfoView;
            }
        }

        private IView CreateNativeAlbumInfoView(IImageView coverArtView, int coverArtSize, WLabel artistLabel, WLabel titleLabel, WLabel metadataLabel)
        {
            return this.CreateView<XContainerView>(holder =>
            {
                var padding = 6;

                // With 68-unit art and 6-unit padding the header is 80 units tall.
                holder.Height = coverArtSize + (padding * 2);

                holder.BackgroundColour = BrandColour.MediumGrey.DarkerShade();

                // The first column is as wide as the header is tall, giving an 80 by 80 cell that
                // the 6-unit margin shrinks to the 68-unit art; the second column takes the rest
                // of the width.
                holder.ColumnDefinitions.Add(new XColumnDefinition() { Width = new GridLength(holder.Height) });
                holder.ColumnDefinitions.Add(new XColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                // Three auto-sized rows stack artist, title and summary in the text column.
                holder.RowDefinitions.Add(new XRowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
                holder.RowDefinitions.Add(new XRowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
                holder.RowDefinitions.Add(new XRowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });

                coverArtView.AsNative<XImageView>(view =>
                {
                    view.Margin = new Thickness(padding);
                    view.Width = coverArtSize;
                    view.Height = coverArtSize;

                    Grid.SetColumn(view, 0);
                    Grid.SetRow(view, 0);
                    // Spanning all three rows keeps the art beside the whole text block instead of
                    // forcing the first row to the art's height.
                    Grid.SetRowSpan(view, 3);

                    holder.Children.Add(view);
                });

                artistLabel.AsNative<XLabel>(view =>
                {
                    view.Padding = new Thickness(0, 5, 0, 0);

                    Grid.SetColumn(view, 1);
                    Grid.SetRow(view, 0);

                    holder.Children.Add(view);
                });

                titleLabel.AsNative<XLabel>(view =>
                {
                    Grid.SetColumn(view, 1);
                    Grid.SetRow(view, 1);

                    holder.Children.Add(view);
                });

                metadataLabel.AsNative<XLabel>(view =>
                {
                    view.Padding = new Thickness(0, 0, 0, 5);

                    Grid.SetColumn(view, 1);
                    Grid.SetRow(view, 2);

                    holder.Children.Add(view);
                });
            });
        }

        public override IListViewRow CreateRow(Type rowType)
        {
            return this.CreateView<AlbumDetailListViewRow>();
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            ISong song = this.Data[rowPath.Row];

            row.AsNative<AlbumDetailListViewRow>(view =>
            {
                // Track numbers are one-based, so row 0 shows 1.
                view.TrackCountLabel.Text = (rowPath.Row + 1).ToString();
                view.TextLabel.Text = song.Title;
                // Shows minutes and two-digit seconds; for example, 185 seconds is shown as 3:05.
                view.DurationLabel.Text = song.Duration.ToString("m':'ss");
            });
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            // The playlist holds the whole album under this screen's title, so playback can go on
            // past the tapped song.
            var playlist = new NowPlayingPlaylist(this.Title, this.Album.Songs);

            // Indexes Album.Songs rather than Data and so relies on both having the same order, as
            // LoadData returns that list.
            PlaybackManager.Instance.PlayPlaylist(playlist, this.Album.Songs[rowPath.Row]);

            // Playback is started before the playback screen is pushed.
            this.NavigationController.PushPlaybackController(true);
        }
    }
}
