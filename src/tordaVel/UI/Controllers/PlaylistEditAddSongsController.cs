/*
 * Lists the downloaded songs, grouped into sections by the initial of their title, so they can be
 * added to the playlist being edited. LoadData keeps only the ISong items from the downloaded
 * media and hands them to Songs, which sorts them and drops the cached groups. SongGroups then
 * rebuilds lazily and backs the section count, section titles, row counts and row binding. Tapping
 * a row or the add-all button adds songs to Playlist and dims the affected rows, while the other
 * header buttons push the playlists, genres and BPM-range add controllers. The header buttons are
 * built lazily, and their handlers are detached on unload.
 */
using tordaVel.Models;
using tordaVel.UI.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WelbeBex.Icons;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Controllers
{
    public partial class PlaylistEditAddSongsController : PlaylistEditAddController<ISong>
    {
        /// <summary>
        /// Sorted list of all downloaded songs. It is set through Songs so that the groups cache is
        /// reset.
        /// </summary>
        private List<ISong> songs;
        /// <summary>
        /// Maps each section key (one initial) to that section's songs, in section order. Null
        /// means the map is rebuilt on the next read of SongGroups.
        /// </summary>
        private OrderedDictionary<string, List<ISong>> songGroups;

        // The header views 
        private IView listHeaderAccessoryView;

        // Menu header buttons
        private tordaVel.UI.Views.ListHeaderButton addAllSongsButton;
        private tordaVel.UI.Views.ListHeaderButton addPlaylistsButton;
        private tordaVel.UI.Views.ListHeaderButton addGenresButton;
        private tordaVel.UI.Views.ListHeaderButton addBPMRangesButton;

        public PlaylistEditAddSongsController() : base()
        {
            Title = Strings.PlaylistEditAddSongsControllerTitle;
        }


        protected List<ISong> Songs
        {
            get => songs;
            set
            {
                songs = value;
                // Sorts the given list in place by natural title order, so sections are created in
                // the order their initials first appear in that order.
                songs.Sort((x, y) => x.Title.NaturalCompareTo(y.Title));
                songGroups = null; // Will be lazily computed
            }
        }
        protected virtual OrderedDictionary<string, List<ISong>> SongGroups
        {
            get
            {
                if (songGroups == null)
                {
                    songGroups = new OrderedDictionary<string, List<ISong>>();
                    foreach (var song in Songs)
                    {
                        // The key is a single character taken from the comparable form of the
                        // title; songs that share it share a section.
                        var initial = song.Title.ComparableString().ComparableChar().ToString();
                        if (!songGroups.TryGetValue(initial, out List<ISong> songs))
                        {
                            songs = new List<ISong>();
                            songGroups[initial] = songs;
                        }
                        songs.Add(song);
                    }

                    // Move the '#' section to the end
                    if (songGroups.Count > 0)
                    {
                        // Only if the first section is the '#' section
                        var theKey = "#";
                        // '#' is moved only when it is the first key; anywhere else it stays where
                        // it is. Remove then Add puts it after every other key, so keys #, A, B
                        // become A, B, #.
                        var firstSection = songGroups.First();
                        if (firstSection.Key == theKey)
                        {
                            var theSongs = songGroups[theKey];
                            songGroups.Remove(theKey);
                            songGroups.Add(theKey, theSongs);
                        }

                        // Sort each group internally
                        foreach (var songGroup in songGroups)
                        {
                            // Within a section, songs are re-sorted by comparable title, which can
                            // differ from the natural order used to build the sections.
                            songGroup.Value.Sort((x, y) => x.Title.ComparableString().CompareTo(y.Title.ComparableString()));
                        }
                    }
                }
                return songGroups;
            }
        }
        /// <summary>
        /// Built on the first read after each load; ViewDidUnloadShared detaches the buttons'
        /// handlers and drops them, so a load after Back builds them again.
        /// </summary>
        protected override IView ListHeaderAccessoryView
        {
            get
            {
                if (listHeaderAccessoryView == null)
                {
                    addAllSongsButton = this.CreateView<ListHeaderButton>(view =>
                    {
                        view.TextLabel.Text = Strings.PlaylistEditAddAllSongsButtonLabel;
                        view.IconView.Image = AddImage;
                        view.Actioned += OnAddAllSongsActivated;
                    });

                    addPlaylistsButton = this.CreateView<ListHeaderButton>(view =>
                    {
                        view.TextLabel.Text = Strings.PlaylistEditAddPlaylistsButtonLabel;
                        view.IconView.Image = DisclosureImage;
                        view.Actioned += OnAddPlaylistsActivated;
                    });

                    addGenresButton = this.CreateView<ListHeaderButton>(view =>
                    {
                        view.TextLabel.Text = Strings.PlaylistEditAddGenresButtonLabel;
                        view.IconView.Image = DisclosureImage;
                        view.Actioned += OnAddGenresActivated;
                    });

                    addBPMRangesButton = this.CreateView<ListHeaderButton>(view =>
                    {
                        view.TextLabel.Text = Strings.PlaylistEditAddBPMRangesButtonLabel;
                        view.IconView.Image = DisclosureImage;
                        view.Actioned += OnAddBPMRangesActivated;
                    });

                    listHeaderAccessoryView = CreateListHeaderAccessoryView(addAllSongsButton, addPlaylistsButton, addGenresButton, addBPMRangesButton);
                }
                return listHeaderAccessoryView;
            }
        }

        public override void ViewDidUnloadShared()
        {
            // The null checks cover an unload that happens before the header was ever read, when
            // no buttons exist.
            if (addAllSongsButton != null)
            {
                addAllSongsButton.Actioned -= OnAddAllSongsActivated;
            }
            if (addPlaylistsButton != null)
            {
                addPlaylistsButton.Actioned -= OnAddPlaylistsActivated;
            }
            if (addGenresButton != null)
            {
                addGenresButton.Actioned -= OnAddGenresActivated;
            }
            if (addBPMRangesButton != null)
            {
                addBPMRangesButton.Actioned -= OnAddBPMRangesActivated;
            }
            listHeaderAccessoryView = null;

            base.ViewDidUnloadShared();
        }
        protected override async Task<List<ISong>> LoadData()
        {
            // Awaits the database query. Non-song media in the result are skipped, so the list
            // capacity is only an upper bound.
            var downloadedItems = await DatabaseManager.Instance.SelectAllDownloadedMediaAsync();
            var downloadedSongs = new List<ISong>(downloadedItems.Count);
            foreach (var item in downloadedItems)
            {
                if (item is ISong song) downloadedSongs.Add(song);
            }
            Songs = downloadedSongs;
            return Songs;
        }

        protected override string GetTitleForSection(int section)
        {
            // Sections are indexed by position in the ordered dictionary, so the section number
            // must be below GetSectionCount.
            return SongGroups.ElementAt(section).Key;
        }

        /// <summary>
        /// With no row given, every visible row is dimmed to alpha 0.25, as when all songs are
        /// added; with a row given, only that row is dimmed. Rows not on screen show as added when
        /// BindRow later finds their song in Playlist.
        /// </summary>
        private void AddSongs(IEnumerable<ISong> songs, ListViewRow row = null)
        {
            Playlist.AddItems(songs);
            foreach (var visibleRow in ListView.VisibleRows)
            {
                if (row != null && visibleRow != row) continue;
                visibleRow.TextLabel.TextColour = visibleRow.TextLabel.TextColour.WithAlpha(0.25);
                visibleRow.DetailTextLabel.TextColour = visibleRow.DetailTextLabel.TextColour.WithAlpha(0.25);
            }
        }

        /// <summary>
        /// Stacks the header buttons one under another, in the order given.
        /// </summary>
        private IView CreateListHeaderAccessoryView(params ListHeaderButton[] buttons)
        {
            return this.CreateView<XContainerView>(view =>
            {
                // The container is as tall as all the buttons together; for example, four buttons
                // of height 50 give 200.
                view.Height = buttons.Sum(button => button.Height);

                foreach (var button in buttons)
                {
                    // Each button gets its own grid row with its own height, and Count - 1 is the
                    // index of the row just added.
                    view.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(button.Height) });
                    System.Windows.Controls.Grid.SetRow(button, view.RowDefinitions.Count - 1);
                    view.Children.Add(button);
                }
            });
        }

        /// <summary>
        /// Adds every loaded song at once and dims all visible rows.
        /// </summary>
        private void OnAddAllSongsActivated()
            => AddSongs(Songs);

        /// <summary>
        /// Each of these handlers pushes a newly created controller every time it fires.
        /// </summary>
        private void OnAddPlaylistsActivated()
            => NavigationController.PushViewController(new PlaylistEditAddPlaylistsController(), true);

        private void OnAddGenresActivated()
            => NavigationController.PushViewController(new PlaylistEditAddGenresController(), true);

        private void OnAddBPMRangesActivated()
            => NavigationController.PushViewController(new PlaylistEditAddBPMRangesController(), true);

        public override int GetSectionCount()
            => SongGroups.Count();

        public override int GetSectionHeaderHeight(int section)
            => 30;

        public override int GetRowCount(int section)
            => SongGroups.ElementAt(section).Value.Count;

        public override IListViewRow CreateRow(Type rowType)
        {
            // Every row carries the add icon as its accessory, and the same static image is shared
            // by all rows.
            var row = this.CreateView<ListViewRow>();
            row.AccessoryView = this.CreateView<IImageView>(view => view.Image = AddImage);
            return row;
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var song = SongGroups.ElementAt(rowPath.Section).Value[rowPath.Row];

            // A null or empty album is left out together with its separator.
            row.DetailTextLabel.Text = (!string.IsNullOrEmpty(song.Album) ? song.Album + " - " : "") + song.Artist;

            row.TextLabel.Text = song.Title;

            // Both branches set the alpha because rows are reused: a row last bound to an added
            // song must be restored to 1.0 when it shows one that is not added.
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
            var song = SongGroups.ElementAt(rowPath.Section).Value[rowPath.Row];
            // The visible row, if any, is passed along so that only that row is dimmed after the
            // add.
            var visibleRow = ListView.GetRowAtPath(rowPath) as ListViewRow;

            AddSongs(new ISong[] { song }, visibleRow);
        }

        #region Shared Resources

        /// <summary>
        /// These are static, so one icon image of each kind is created and shared by every
        /// instance.
        /// </summary>
        private static readonly Image AddImage = Icon.Image("plus", 20, Colour.White);
        private static readonly Image DisclosureImage = Icon.Image("chevron-right", 20, Colour.White);

        #endregion
    }
}
