/*
 * Shows one playlist's items as a searchable list that plays from a tapped row, with header
 * buttons to play the whole playlist on repeat or shuffled. For playlists that allow editing,
 * renaming or deleting, it adds a navigation-bar menu and a per-row remove menu. Reads for the
 * list (LoadData, GetRowCount, BindRow) go through Playlist, while every change goes through
 * DynamicPlaylist, is committed with FinaliseChanges and then refreshes the list view. A
 * PlaylistsChanged subscription, held between ViewDidLoadShared and ViewDidUnloadShared, swaps in
 * the updated playlist and rebinds. The native menu button is created in ViewDidLoadNative and
 * removed again in ViewDidUnloadNative.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeBex.Icons;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using tordaVel.Models;
using tordaVel.UI.Views;
using tordaVel.UI.Controllers;

namespace tordaVel.UI.Controllers
{
    using IPlaylist = Models.IPlaylist;
    using ISong = Models.ISong;

    public partial class PlaylistDetailController : ListController<IAudioMedia>, ISortableListController
    {
        /// <summary>
        /// The ellipsis button placed in the navigation bar's right-hand holder. It stays null when
        /// no menu is built, which ViewDidUnloadNative checks before removing it.
        /// </summary>
        XImageButton menuButton;
        /// <summary>
        /// When true, tapping a row does not start playback (see OnRowActioned).
        /// </summary>
        bool inEditMode;

        IPlaylist playlist;
        DynamicPlaylist dynamicPlaylist;

        /// <summary>
        /// The playlist that every read in this controller uses; OnPlaylistsChanged replaces it
        /// with the updated object.
        /// </summary>
        protected IPlaylist Playlist { get => playlist; set => playlist = value; }
        protected DynamicPlaylist DynamicPlaylist
        {
            get
            {
                // Resolved lazily and cached on first access. Null means the playlist cannot be
                // edited here, and every action below checks for it.
                if(dynamicPlaylist == null)
                {
                    dynamicPlaylist = playlist as DynamicPlaylist;
                }

                return dynamicPlaylist;
            }
        }

        /// <summary>
        /// Only assigns Playlist; the constructor and OnPlaylistsChanged both call it after setting
        /// the playlist.
        /// </summary>
        void PersistData(IPlaylist playlist)
        {
            this.Playlist = playlist;
        }

        public override void ViewDidLoadNative()
        {
            base.ViewDidLoadNative();

            // With none of the three capabilities, no menu button is created at all.
            if(this.Playlist.CanEdit || this.Playlist.CanDelete || this.Playlist.CanRename)
            {
                // Captured once when the view loads; the menu's Clear item below uses this value,
                // not the item count at click time.
                var hasItems = Playlist.HasItems;

                // A skipped playlist gets no menu button while it is empty; any other playlist
                // gets one even with no items.
                if(hasItems || !this.IsSkippedPlaylist)
                {
                    this.menuButton = this.CreateView<XImageButton>((view) => {
                        view.Image = (Image) Icon.Image("ellipsis-h", 20, BrandColour.MediumGrey);
                        view.HighlightedImage = view.Image.TintedImage(BrandColour.Pink);
                        view.MouseUp += (sender, e) => {
                            // The menu is rebuilt on every click, so the CanEdit, CanRename and
                            // CanDelete checks use the playlist as it is at that moment.
                            var menu = this.CreateMenu();

                            if(this.Playlist.CanEdit)
                            {
                                var addSongs = new System.Windows.Controls.MenuItem {
                                    Header = Strings.AddSongsButtonTitle
                                };

                                addSongs.Click += (a, b) => {
                                    this.AddPlaylistItems();
                                };

                                menu.Items.Add(addSongs);

                                if(hasItems)
                                {
                                    var clear = new System.Windows.Controls.MenuItem {
                                        Header = Strings.ClearButtonTitle
                                    };

                                    clear.Click += (a, b) => {
                                        this.ClearPlaylistItems();
                                    };

                                    menu.Items.Add(clear);
                                }
                            }

                            if(this.Playlist.CanRename)
                            {
                                var rename = new System.Windows.Controls.MenuItem {
                                    Header = Strings.RenameButtonTitle
                                };

                                rename.Click += (a, b) => {
                                    this.RenamePlaylist();
                                };

                                menu.Items.Add(rename);
                            }

                            if(this.Playlist.CanDelete)
                            {
                                var delete = new System.Windows.Controls.MenuItem {
                                    Header = Strings.DeleteButtonTitle
                                };

                                delete.Click += (a, b) => {
                                    this.DeletePlaylist();
                                };

                                menu.Items.Add(delete);
                            }

                            // Anchors the popup to the clicked button so it opens beside it.
                            menu.PlacementTarget = sender as System.Windows.FrameworkElement;

                            menu.IsOpen = true;
                        };
                        // Added from inside the configuration callback, so the button is in the
                        // bar as soon as it is created.
                        this.NavigationController.RightBarItemHolder.Children.Add(view);
                    });
                }
            }
        }

        public override void ViewDidUnloadNative()
        {
            if(this.menuButton != null)
                this.NavigationController.RightBarItemHolder.Children.Remove(this.menuButton);

            base.ViewDidUnloadNative();
        }

        /// <summary>
        /// Lays the two buttons out in a three-column grid: the repeat button sized to content on
        /// the left, an empty canvas taking the remaining star width in the middle, and the shuffle
        /// button sized to content on the right. The container copies the repeat button's height
        /// and background so the row looks like one strip.
        /// </summary>
        IView CreateListHeaderAccessoryView(ListHeaderButton repeatButton, ListHeaderButton shuffleButton)
        {
            return this.CreateView<XContainerView>((view) => {
                view.Height = repeatButton.Height;
                view.BackgroundColour = repeatButton.BackgroundColour;

                view.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto) });
                view.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                view.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto) });

                var canvas = new System.Windows.Controls.Canvas();

                System.Windows.Controls.Grid.SetColumn(repeatButton, 0);
                System.Windows.Controls.Grid.SetColumn(canvas, 1);
                System.Windows.Controls.Grid.SetColumn(shuffleButton, 2);

                view.Children.Add(repeatButton);
                view.Children.Add(canvas);
                view.Children.Add(shuffleButton);
            });
        }

        /// <summary>
        /// Shared styling for the navigation-bar menu and the row menus; a new instance is returned
        /// on each call.
        /// </summary>
        System.Windows.Controls.ContextMenu CreateMenu()
        {
            return new System.Windows.Controls.ContextMenu {
                HasDropShadow = false,
                Padding = new System.Windows.Thickness(4, 0, 4, 2)
            };
        }

        void BindNativeListViewRow(IAudioMedia item, ListViewRow row)
        {
            if(this.Playlist.CanEdit)
            {
                // The list view reuses rows: the handler is attached once, on the row's first
                // bind, and acts on the item the row shows when it is clicked.
                var isFirstBind = row.Tag == null;
                row.Tag = item;
                if(!isFirstBind)
                    return;

                // Reads row.Tag at click time rather than capturing item, so a reused row removes
                // the item it currently shows.
                row.MouseUp += (sender, e) => {
                    var menu = this.CreateMenu();

                    // The label is formatted with the current playlist name; the trash icon is
                    // drawn in red.
                    var remove = new System.Windows.Controls.MenuItem {
                        Header = string.Format(Strings.PlaylistDetailRemoveSongLabel, this.Playlist.Name),
                        Icon = new System.Windows.Controls.Image { Source = (System.Windows.Media.ImageSource) Icon.Image("trash-alt", 20, Colour.Red) }
                    };

                    remove.Click += (a, b) => {
                        this.RemovePlaylistItem((IAudioMedia) row.Tag);
                    };

                    menu.Items.Add(remove);
                    menu.PlacementTarget = sender as System.Windows.FrameworkElement;

                    menu.IsOpen = true;
                };
            }
        }

        /// <summary>
        /// The field starts with the playlist's current name.
        /// </summary>
        void PromptForPlaylistName(System.Action<string> resultHandler)
        {
            this.PromptForText(Strings.PlaylistNamePromptTitle, this.Playlist.Name, resultHandler);
        }

        /// <summary>
        /// Opens the add-songs window over the playlist; its changes are saved when it closes.
        /// </summary>
        void PresentAddSongsController()
        {
            // Owner ties the modal window to the window hosting this controller. ShowDialog blocks
            // until the window is closed, so Finalise runs only after editing ends.
            var controller = new PlaylistEditController(this.DynamicPlaylist)
            {
                Owner = System.Windows.Window.GetWindow(this)
            };
            controller.ShowDialog();
            controller.Finalise();
        }

        #region Lifecycle

        /// <summary>
        /// The window title starts as the playlist name and is changed again only by
        /// RenamePlaylist.
        /// </summary>
        public PlaylistDetailController(IPlaylist playlist)
        {
            this.Title = playlist.Name;
            this.Playlist = playlist;

            this.PersistData(playlist);
        }

        public override void ViewDidLoadShared()
        {
            base.ViewDidLoadShared();

            // Paired with the removal in ViewDidUnloadShared; without it the manager's event would
            // keep calling this controller after it unloads.
            PlaylistManager.Instance.PlaylistsChanged += OnPlaylistsChanged;
        }

        public override void ViewDidUnloadShared()
        {
            PlaylistManager.Instance.PlaylistsChanged -= OnPlaylistsChanged;

            base.ViewDidUnloadShared();
        }
        #endregion

        #region ListController

        protected override string NoDataText
        {
            get
            {
                return Strings.NoSongsLabel;
            }
        }

        public override bool IsSearchable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Compared by Key with the SkippedPlaylist singleton, not by reference.
        /// </summary>
        bool IsSkippedPlaylist
        {
            get
            {
                return this.Playlist.Key == SkippedPlaylist.Instance.Key;
            }
        }

        IView listHeaderAccessoryView;
        /// <summary>
        /// Built on first access and cached, so the buttons and their handlers are created only
        /// once. The repeat button is hidden when the authenticated user's client disables repeat.
        /// </summary>
        protected override IView ListHeaderAccessoryView
        {
            get
            {
                if(this.listHeaderAccessoryView == null)
                {
                    var repeatButton = this.CreateView<ListHeaderButton>((view) => {
                        view.IsHidden = User.AuthenticatedUser.Client.DisableRepeat;
                        view.TextLabel.Text = Strings.SongsRepeatButtonLabel;
                        view.IconView.Image = (Image) Icon.Image("repeat-alt", 20, Colour.White);
                        view.Actioned += HandleRepeatActioned;
                    });

                    var shuffleButton = this.CreateView<ListHeaderButton>((view) => {
                        view.TextLabel.Text = Strings.SongsShuffleButtonLabel;
                        view.IconView.Image = (Image) Icon.Image("random", 20, Colour.White);
                        view.Actioned += HandleShuffleActioned;
                    });

                    this.listHeaderAccessoryView = this.CreateListHeaderAccessoryView(repeatButton, shuffleButton);
                }

                return this.listHeaderAccessoryView;
            }
        }

        /// <summary>
        /// Matches by Key because the changed playlist can be a different object from the one held
        /// here. Only the first match is handled, then the loop stops. DoOnMain runs the swap and
        /// BindData on the main thread, since BindData updates the UI.
        /// </summary>
        void OnPlaylistsChanged(object sender, PlaylistManager.PlaylistsChangedEventArgs e)
        {
            foreach(var changedPlaylist in e.ChangedPlaylists)
            {
                if(changedPlaylist.Key == this.Playlist.Key)
                {
                    Async.DoOnMain(() => {
                        this.Playlist = changedPlaylist;
                        this.PersistData(this.Playlist);
                        this.BindData();
                    });

                    break;
                }
            }
        }

        /// <summary>
        /// Reads Playlist.Items on a thread-pool task and hands that list to the base controller.
        /// </summary>
        protected override async Task<List<IAudioMedia>> LoadData()
        {
            return await Task.Run<List<IAudioMedia>>(() =>
            {
                return this.Playlist.Items;
            });
        }

        /// <summary>
        /// The repeat and shuffle handlers differ only in the first two NowPlayingPlaylist flags:
        /// true, false here and false, true for shuffle. Both pass null as the starting item and
        /// then push the playback screen.
        /// </summary>
        void HandleRepeatActioned()
        {
            var playlist = new NowPlayingPlaylist(this.Playlist.Name, this.Playlist.Items, true, false, false);

            PlaybackManager.Instance.PlayPlaylist(playlist, null);
            this.NavigationController.PushPlaybackController(true);
        }

        void HandleShuffleActioned()
        {
            var playlist = new NowPlayingPlaylist(this.Playlist.Name, this.Playlist.Items, false, true, false);

            PlaybackManager.Instance.PlayPlaylist(playlist, null);
            this.NavigationController.PushPlaybackController(true);
        }

        #region Actions

        /// <summary>
        /// Each action below does nothing when the playlist is not a DynamicPlaylist, even if its
        /// menu item was shown.
        /// </summary>
        void AddPlaylistItems()
        {
            if(this.DynamicPlaylist != null)
            {
                this.PresentAddSongsController();
            }
        }

        void RemovePlaylistItem(IAudioMedia item)
        {
            if(this.DynamicPlaylist != null)
            {
                // RemoveItems takes a collection, so the single item is wrapped in a one-element
                // array. FinaliseChanges commits the removal before NotifyDataChanged makes the
                // list read Items again.
                var itemsToRemove = new IAudioMedia[] { item };

                this.DynamicPlaylist.RemoveItems(itemsToRemove);
                this.DynamicPlaylist.FinaliseChanges();
                this.ListView.NotifyDataChanged();
            }
        }

        void ClearPlaylistItems()
        {
            if(this.DynamicPlaylist != null)
            {
                var alert = new Alert();
                alert.Title = Strings.ConfirmationAlertTitle;
                alert.PrimaryButton = new Alert.Button { Type = Alert.ButtonType.Cancel, Label = Strings.CancelButtonLabel };

                alert.SecondaryButtons = new[]
                {
                    new Alert.Button { Type = Alert.ButtonType.Destructive, Label = Strings.PlaylistDetailClearSongsAlertButtonLabel },
                };

                alert.Closed = (button) => {
                    // Only a result of 1 clears the playlist; any other result leaves it as it
                    // was.
                    if(button == 1)
                    {
                        this.DynamicPlaylist.ClearItems();
                        this.DynamicPlaylist.FinaliseChanges();
                        this.ListView.NotifyDataChanged();
                    }
                };

                alert.Open(this);
            }
        }

        void RenamePlaylist()
        {
            if(this.DynamicPlaylist != null)
            {
                this.PromptForPlaylistName((playlistTitle) => {
                    this.DismissKeyboard();

                    // An empty or whitespace-only name, for example "   ", is replaced with the
                    // untitled playlist name.
                    if(string.IsNullOrWhiteSpace(playlistTitle))
                        playlistTitle = Strings.UntitledPlaylistName;

                    this.DynamicPlaylist.Name = playlistTitle;
                    // The playlist is saved through the manager first; only then is the local
                    // title updated to match.
                    PlaylistManager.Instance.SavePlaylist(this.DynamicPlaylist);

                    this.Title = playlistTitle;
                });
            }
        }

        void DeletePlaylist()
        {
            if(this.DynamicPlaylist != null)
            {
                var alert = new Alert();
                alert.Title = Strings.ConfirmationAlertTitle;
                alert.PrimaryButton = new Alert.Button { Type = Alert.ButtonType.Cancel, Label = Strings.CancelButtonLabel };

                alert.SecondaryButtons = new[]
                {
                    new Alert.Button { Type = Alert.ButtonType.Destructive, Label = Strings.PlaylistDetailDeletePlaylistAlertButtonLabel },
                };

                alert.Closed = (button) => {
                    if(button == 1)
                    {
                        // Unsubscribing before removal means no later PlaylistsChanged reaches
                        // this controller while it is being popped. The second removal in
                        // ViewDidUnloadShared then finds no handler and does nothing.
                        PlaylistManager.Instance.PlaylistsChanged -= OnPlaylistsChanged;
                        PlaylistManager.Instance.RemovePlaylist(this.DynamicPlaylist);

                        this.NavigationController.PopViewController(true);
                    }
                };

                alert.Open(this);
            }
        }

        #endregion
        #endregion

        #region ISortableListController

        /// <summary>
        /// Moves the item within the playlist and saves the new order.
        /// </summary>
        public void RowMoved(RowPath fromPath, RowPath toPath)
        {
            // Removes the item first and then inserts it, so toPath.Row is an index in the
            // shortened list. Example: moving row 0 in [A,B,C,D] to row 2 gives [B,C,D] and then
            // [B,C,A,D]. The new order is committed with FinaliseChanges.
            if(this.DynamicPlaylist != null)
            {
                var items = this.DynamicPlaylist.Items;
                var item = items[fromPath.Row];

                items.RemoveAt(fromPath.Row);
                items.Insert(toPath.Row, item);
                this.DynamicPlaylist.FinaliseChanges();
            }
        }

        #endregion

        #region IListViewDataSource

        /// <summary>
        /// Ignores section: every section reports the full item count.
        /// </summary>
        public override int GetRowCount(int section)
        {
            return this.Playlist.Items.Count;
        }

        /// <summary>
        /// Rows are reused, so the detail text is cleared first; otherwise media that is not an
        /// ISong would keep the previous row's artist.
        /// </summary>
        public override void BindRow(RowPath rowPath, IListViewRow row)
        {
            var item = this.Playlist.Items[rowPath.Row];
            row.TextLabel.Text = item.Title;
            row.DetailTextLabel.Text = null;

            var song = item as ISong;

            if(song != null)
                row.DetailTextLabel.Text = song.Artist;

            // The disclosure image is set only when the row's accessory is an image view.
            var accessoryView = row.AccessoryView as IImageView;

            if(accessoryView != null)
                accessoryView.Image = ListViewRow.DefaultDisclosureImage;

            // The cast assumes rows are ListViewRow instances; the remove menu is attached only
            // for editable playlists.
            this.BindNativeListViewRow(item, (ListViewRow) row);
        }

        #endregion

        #region IListViewDelegate

        /// <summary>
        /// Plays the whole playlist, starting from the tapped item, and opens the playback screen.
        /// </summary>
        public override void OnRowActioned(RowPath rowPath)
        {
            if(!this.inEditMode)
            {
                var items = this.Playlist.Items;

                var playlist = new NowPlayingPlaylist(this.Playlist.Name, items);

                PlaybackManager.Instance.PlayPlaylist(playlist, items[rowPath.Row]);
                this.NavigationController.PushPlaybackController(true);
            }
        }

        #endregion
    }
}
