/*
 * Lists songs in sections keyed by the first comparable character of each title, with repeat and
 * shuffle buttons in the header. The songs come from the constructor or, if none are given, from
 * all downloaded media filtered to songs. Setting Songs sorts it by natural title order and drops
 * the cached grouping; SongGroups rebuilds it on the next read. Every section and row method reads
 * SongGroups by position. Tapping a row plays all listed songs in on-screen order, starting at the
 * tapped song.
 */
using Plugin.GoogleAnalytics;
using tordaVel.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using static tordaVel.Models.NowPlayingPlaylist;

namespace tordaVel.UI.Controllers
{
    public class SongListController : ListController<ISong>
    {
        List<ISong> songs;

        /// <summary>
        /// The setter sorts the given list in place, so a caller's list is reordered.
        /// </summary>
        protected List<ISong> Songs
        {
            get
            {
                return songs;
            }
            set
            {
                songs = value;
                songs.Sort((x, y) => x.Title.NaturalCompareTo(y.Title));
                // Forces the next SongGroups read to regroup; a subclass cache behind an
                // overridden SongGroups is not touched.
                songGroups = null;
            }
        }

        OrderedDictionary<string, List<ISong>> songGroups;

        protected virtual OrderedDictionary<string, List<ISong>> SongGroups
        {
            get
            {
                if (songGroups == null)
                {
                    songGroups = new OrderedDictionary<string, List<ISong>>();

                    //Get song groupings
                    foreach (var song in Songs)
                    {
                        // A one-character key from the title's comparable form; sections appear in
                        // the order keys are first met in the title-sorted list.
                        var key = song.Title.ComparableString().ComparableChar().ToString();
                        if (!songGroups.TryGetValue(key, out List<ISong> group))
                        {
                            group = new List<ISong>();
                            songGroups[key] = group;
                        }
                        group.Add(song);
                    }

                    //Sort '#' group to last
                    if (songGroups.Count > 0)
                    {
                        var hashKey = "#";
                        var firstPair = songGroups.First();
                        // Only the first section is checked; if it is "#", removing and re-adding
                        // it moves it to the end of insertion order.
                        if (firstPair.Key == hashKey)
                        {
                            var hashGroup = songGroups[hashKey];
                            songGroups.Remove(hashKey);
                            songGroups.Add(hashKey, hashGroup);
                        }
                    }

                    //Sort inside groups
                    foreach (var group in songGroups)
                        group.Value.Sort((x, y) => x.Title.ComparableString().CompareTo(y.Title.ComparableString()));
                }
                return songGroups;
            }
        }

        IView listHeaderAccessoryView;
        public override bool IsSearchable => true;
        protected override IView ListHeaderAccessoryView
        {
            get
            {
                if (listHeaderAccessoryView == null)
                {
                    var repeatButton = this.CreateView<Views.ListHeaderButton>(view =>
                    {
                        // Hidden for clients that have repeat disabled.
                        view.IsHidden = User.AuthenticatedUser.Client.DisableRepeat;
                        view.TextLabel.Text = Strings.SongsRepeatButtonLabel;
                        view.IconView.Image = WelbeBex.Icons.Icon.Image("repeat-alt", 20, Colour.White);
                        view.Actioned += OnRepeatActivated;
                    });
                    var shuffleButton = this.CreateView<Views.ListHeaderButton>(view =>
                    {
                        view.TextLabel.Text = Strings.SongsShuffleButtonLabel;
                        view.IconView.Image = WelbeBex.Icons.Icon.Image("random", 20, Colour.White);
                        view.Actioned += OnShuffleActivated;
                    });
                    // Built once, so each button's handler is attached only once.
                    listHeaderAccessoryView = CreateListHeaderAccessoryView(repeatButton, shuffleButton);
                }
                return listHeaderAccessoryView;
            }
        }

        public SongListController()
        {
            Title = Strings.SongListControllerTitle;
        }

        /// <summary>
        /// Songs given here make LoadData return them without a database query.
        /// </summary>
        public SongListController(List<ISong> songs) : this() => PersistData(songs);

        private void PersistData(List<ISong> songs)
        {
            Songs = songs;
        }

        protected override async Task<List<ISong>> LoadData()
        {
            // Songs given to the constructor are shown as they are; otherwise the whole library.
            if (Songs != null)
                return Songs;

            List<IAudioMedia> allMedia = await DatabaseManager.Instance.SelectAllDownloadedMediaAsync();

            List<ISong> songs = new List<ISong>(allMedia.Count);
            // Media that are not songs are dropped.
            foreach (var media in allMedia)
                if (media is ISong) songs.Add((ISong)media);

            // Assigned through the setter, so the list is sorted and the grouping reset before it
            // is returned.
            Songs = songs;
            return songs;
        }

        protected override string GetTitleForSection(int section)
        {
            return SongGroups.ElementAt(section).Key;
        }
        IView CreateListHeaderAccessoryView(Views.ListHeaderButton repeatButton, Views.ListHeaderButton shuffleButton)
        {
            return this.CreateView<XContainerView>(view =>
            {
                view.Height = repeatButton.Height;
                view.BackgroundColour = repeatButton.BackgroundColour;

                // Auto, star, auto columns: repeat sits left, shuffle right, and the empty divider
                // takes the remaining width.
                view.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto) });
                view.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                view.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto) });

                System.Windows.Controls.Canvas divider = new System.Windows.Controls.Canvas();

                System.Windows.Controls.Grid.SetColumn(repeatButton, 0);
                System.Windows.Controls.Grid.SetColumn(divider, 1);
                System.Windows.Controls.Grid.SetColumn(shuffleButton, 2);

                view.Children.Add(repeatButton);
                view.Children.Add(divider);
                view.Children.Add(shuffleButton);
            });
        }

        void OnRepeatActivated()
        {
            // Differs from the shuffle handler only in which of the three flags is set; both play
            // Songs in its title-sorted order.
            var playlist = new NowPlayingPlaylist(Title, Songs, true, false, false);
            PlaybackManager.Instance.PlayPlaylist(playlist, null);
            NavigationController.PushPlaybackController(true);
        }

        void OnShuffleActivated()
        {
            var playlist = new NowPlayingPlaylist(Title, Songs, false, true, false);
            PlaybackManager.Instance.PlayPlaylist(playlist, null);
            NavigationController.PushPlaybackController(true);
        }

        public override int GetSectionCount()
        {
            return SongGroups.Count();
        }

        public override int GetSectionHeaderHeight(int section)
        {
            return 30;
        }

        public override int GetRowCount(int section)
        {
            // ElementAt walks the sections in order on every call.
            return SongGroups.ElementAt(section).Value.Count;
        }

        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var song = SongGroups.ElementAt(rowPath.Section).Value[rowPath.Row];
            row.TextLabel.Text = song.Title;
            // Detail reads "Album - Artist", or only the artist when the album is empty or null;
            // e.g. "Blue" and "Ann" give "Blue - Ann".
            row.DetailTextLabel.Text = (!string.IsNullOrEmpty(song.Album) ? song.Album + " - " : "") + song.Artist;
        }

        public override void OnRowActioned(RowPath rowPath)
        {
            // Flattens the sections in display order so playback follows the screen, then starts
            // at the tapped song.
            List<ISong> songs = new List<ISong>();
            foreach (var group in SongGroups)
                foreach (var groupSong in group.Value)
                    songs.Add(groupSong);

            var playlist = new NowPlayingPlaylist(Title, songs);
            var song = SongGroups.ElementAt(rowPath.Section).Value[rowPath.Row];

            PlaybackManager.Instance.PlayPlaylist(playlist, song);
            NavigationController.PushPlaybackController(true);
        }
    }
}
