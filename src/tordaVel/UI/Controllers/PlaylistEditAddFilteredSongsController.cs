/*
 * Shows a given set of songs sorted by title and lets the user add one song, or all of them, to
 * the playlist being edited. The list arrives through the constructor, which stores and sorts it,
 * and LoadData, GetRowCount and BindRow all read that same Songs list. An added song is marked by
 * fading its row text to a quarter opacity. This happens right away in AddSongs, and again
 * whenever BindRow finds the song already in the playlist.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;
using tordaVel.Models;
using WelbeBex.Icons;
using WelbeBex.Xplat.UI;
using ListViewRow = tordaVel.UI.Views.ListViewRow;
using ListHeaderButton = tordaVel.UI.Views.ListHeaderButton;

namespace tordaVel.UI.Controllers
{
    public partial class PlaylistEditAddFilteredSongsController : PlaylistEditAddController<ISong>
    {
        private const string SongsKey = "Songs";

        private List<ISong> songs;
        private static readonly Image AddImage = Icon.Image("plus", 20, (Color)Colour.White);
        private IView listHeaderAccessoryView;

        public PlaylistEditAddFilteredSongsController(List<ISong> songs)
        {
            Title = Strings.SongListControllerTitle;
            
            PersistData(songs);
        }
        
        private void PersistData(List<ISong> songs)
        {
            Songs = songs;
        }

        protected List<ISong> Songs
        {
            get { return songs; }
            // List.Sort reorders the list it is given in place, so the caller's own list ends up
            // sorted by title as well.
            set
            {
                songs = value;
                songs.Sort((x, y) => x.Title.NaturalCompareTo(y.Title));
            }
        }

        protected override IView ListHeaderAccessoryView
        {
            get
            {
                // The header button is created once and cached, so its Actioned handler is
                // attached only one time however often the property is read.
                if (listHeaderAccessoryView == null)
                {
                    listHeaderAccessoryView = this.CreateView(
                        (ListHeaderButton view) =>
                        {
                            view.TextLabel.Text = Strings.PlaylistEditAddAllSongsButtonLabel;
                            view.IconView.Image = Icon.Image("plus", 20, (Color)Colour.White);
                            view.Actioned += OnAddAllSongsActivated;
                        });
                }
                return listHeaderAccessoryView;
            }
        }

        protected override async Task<List<ISong>> LoadData()
        {
            return Songs;
        }

        private void OnAddAllSongsActivated()
        {
            AddSongs(Songs);
        }

        /// <summary>
        /// With no row given, every visible row is faded, which matches adding all songs; with a
        /// row, only that row is faded. Rows off screen pick up the faded look later through
        /// BindRow.
        /// </summary>
        private void AddSongs(
            IEnumerable<ISong> songs, 
            ListViewRow row = null)
        {
            Playlist.AddItems(songs);
            foreach (var visibleRow in ListView.VisibleRows)
            {
                if (row != null && visibleRow != row) continue;
                visibleRow.TextLabel.TextColour =
                    visibleRow.TextLabel.TextColour.WithAlpha(0.25);
                visibleRow.DetailTextLabel.TextColour =
                    visibleRow.DetailTextLabel.TextColour.WithAlpha(0.25);
            }
        }

        public override int GetRowCount(int section)
        {
            return Songs.Count;
        }

        public override IListViewRow CreateRow(Type rowType)
        {
            var row = this.CreateView<ListViewRow>();
            row.AccessoryView = this.CreateView(
                (IImageView view) => { view.Image = AddImage; });
            return row;
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var song = Songs[rowPath.Row];
            row.TextLabel.Text = song.Title;
            row.DetailTextLabel.Text = (!string.IsNullOrEmpty(song.Album) ? song.Album + " - " : "") + song.Artist;
            // Both branches set the alpha, so a row bound earlier to an added song gets full
            // opacity back when it is bound to a song not in the playlist.
            if (Playlist.ContainsItem(song))
            {
                row.TextLabel.TextColour = row.TextLabel.TextColour.WithAlpha(0.25);
                row.DetailTextLabel.TextColour = row.DetailTextLabel.TextColour.WithAlpha(0.25);
            }
            else
            {
                row.TextLabel.TextColour = row.TextLabel.TextColour.WithAlpha(1.0);
                row.DetailTextLabel.TextColour = row.DetailTextLabel.TextColour.WithAlpha(1.0);
            }
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            var song = Songs[rowPath.Row];
            var row = ListView.GetRowAtPath(rowPath) as ListViewRow;
            AddSongs(new[] {song}, row);
        }
    }
}
