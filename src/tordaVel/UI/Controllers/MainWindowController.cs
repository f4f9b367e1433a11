/*
 * Builds and runs the app's main window: a three-column layout holding a sidebar menu, a
 * navigation stack for lists and a playback pane. It also turns playlist, download and playback
 * manager events into alerts on the main thread, and asks for confirmation before closing while
 * audio plays. A few seconds after the window first appears, it starts "play all" playback once.
 * ViewDidLoadNative must run before SwitchToController, because it creates listController.
 * ViewDidLoadShared records whether this is the first launch, subscribes to the manager events and
 * creates the now-playing button; ViewDidUnloadShared removes those same subscriptions.
 * GetController maps each menu item to a new or cached controller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using tordaVel.Audio;
using tordaVel.Models;
using tordaVel.UI.Views;

namespace tordaVel.UI.Controllers {
    /// <summary>
    /// Main window controller.
    /// </summary>
    public class MainWindowController : WindowController {
        /// <summary>
        /// Navigation stack shown in the middle column, created in ViewDidLoadNative;
        /// SwitchToController replaces its whole stack, so it needs this field set first.
        /// </summary>
        private NavigationController listController;
        /// <summary>
        /// Created in ViewDidLoadShared; SetPlayingButtonHidden uses it without a null check, so
        /// that method needs ViewDidLoadShared to have run.
        /// </summary>
        private IImageButton nowPlayingButton;
        /// <summary>
        /// True only if Settings.HasBeenLaunched was false when this controller's shared view
        /// loaded; it keeps that value for the controller's lifetime even though the setting is
        /// then set to true.
        /// </summary>
        private bool isFirstLaunch;
        /// <summary>
        /// Filled and read only by GetController when canCache is true; SwitchToMenuItem passes
        /// false, so menu navigation neither uses nor fills this cache.
        /// </summary>
        private readonly Dictionary<MenuItem, ViewController> controllerCache = new Dictionary<MenuItem, ViewController>();

        #region Constructors, Destructor & Finalizer

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainWindowController() {
        }

        #endregion

        #region Overrideable methods

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            // Title bar colour and height are set after base initialisation, so these values
            // replace any defaults the base applies.
            WindowTitleBrush = (SolidColorBrush)BrandColour.DarkGrey;
            TitlebarHeight = 60;

            AudioManager.Instance.Initialise();
        }

        /// <summary>
        /// Called to load the view.
        /// </summary>
        public override void ViewDidLoadNative() {
            base.ViewDidLoadNative();

            // Title bar logo.
            System.Windows.Controls.Image image = this.FindDescendant<System.Windows.Controls.Image>("WindowTitleLogo");
            // FindDescendant's result is used without a null check, so the window template must
            // contain an Image named WindowTitleLogo.
            image.Source = (BitmapSource)WelbeBex.Xplat.UI.Image.FromBundle("logo");

            // An outer grid is added to the container view, and the three-column grid is nested
            // inside it.
            LayoutGrid layoutGrid = new LayoutGrid();
            View.AsNative<XContainerView>().Children.Add(layoutGrid);

            LayoutGrid grid = new LayoutGrid();
            grid.SnapsToDevicePixels = true;
            // Fixed 250-unit sidebar, fixed 375-unit list, and a star column for playback; a
            // 1200-unit-wide grid leaves 1200 - 250 - 375 = 575 for playback.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(250), Focusable = false });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(375) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            layoutGrid.Children.Add(grid);

            // Sidebar view.
            MenuController menuController = new MenuController();
            Grid.SetColumn(menuController, 0);
            grid.Children.Add(menuController);

            // Separator.
            Border sep = new Border {
                BorderBrush = (SolidColorBrush)BrandColour.MediumKeyline,
                BorderThickness = new Thickness(0, 0, 1, 0)
            };
            // The border fills column 1 with only a right-hand thickness of 1, so it draws a
            // keyline between the list and playback columns while also hosting the list controller
            // as its Child.
            Grid.SetColumn(sep, 1);
            grid.Children.Add(sep);

            // List view
            this.listController = new NavigationController(new PlaylistListController());
            // The list stack starts with the playlist list as its root controller.
            sep.Child = listController;

            // Playback view
            PlaybackController pc = new PlaybackController();
            Grid.SetColumn(pc, 2);
            grid.Children.Add(pc);
        }

        /// <summary>
        /// Tab is marked handled during the preview phase, so no element in the window receives Tab
        /// and focus never moves by Tab; every other key goes to the base handler.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            switch (e.Key) {
                case Key.Tab:
                    e.Handled = true;
                    break;
                default:
                    base.OnPreviewKeyDown(e);
                    break;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            // If we're just logging out, it's fine, so exit immediately.
            if (App.Instance.IsLoggingOut) {
                return;
            }

            Log.Info("Main window close requested.");

            // While audio plays, closing waits on an alert whose primary button keeps the app open
            // and whose one secondary button exits.
            if (PlaybackManager.Instance.IsPlaying) {
                Log.Info("Audio is still playing, so asking the user if they really want to close the app.");
                new Alert() {
                    Title = Strings.ExitAlertTitle,
                    Message = Strings.ExitAlertMessage,
                    PrimaryButton = Strings.ExitAlertCancelButtonLabel,
                    SecondaryButtons = new Alert.Button[] { Strings.ExitAlertExitButtonLabel },
                    Closed = (int button) => {
                        // The handler treats index 1 as the exit button and any other index as
                        // staying open.
                        if (button == 1) {
                            Log.Info("User chose to exit app while playback is active, app exiting.");
                            // Log.TearDown runs before Kill because Process.Kill ends the process
                            // at once, leaving no later point to close the log.
                            Log.TearDown();
                            base.OnClosing(e);
                            Process.GetCurrentProcess().Kill();
                        }
                        else {
                            Log.Info("User chose to leave app running.");
                            // The close is cancelled from inside the alert callback, through the
                            // same event args passed to OnClosing.
                            e.Cancel = true;
                        }
                    }
                }.Open(this);
            }
            else {
                Log.Info("Main window closing, app exiting.");
                Log.TearDown();
                base.OnClosing(e);
                Process.GetCurrentProcess().Kill();
            }
        }

        #endregion

        /// <summary>
        /// Switches the table view to a different controller.
        /// </summary>
        /// <param name="controller">Controller.</param>
        private void SwitchToController(ViewController controller) {
            // The new list holds only the given controller, so any controllers pushed onto the
            // stack are dropped rather than kept under it.
            List<ViewController> newControllers = new List<ViewController> {
                controller
            };

            this.listController.ViewControllers = newControllers;
        }

        private void PresentPlaybackController() {
        }

        private void CloseMenu() {
        }

        public override void ViewDidLoadShared() {
            base.ViewDidLoadShared();

            // Read before the flag is set, for the new-music alert.
            isFirstLaunch = !Settings.HasBeenLaunched;
            Settings.HasBeenLaunched = true;

            // Each subscription here is matched by a removal in ViewDidUnloadShared; a handler
            // added here without a matching removal would keep this controller reachable from the
            // manager singletons.
            PlaylistManager.Instance.NewPlaylistsAvailable += OnNewPlaylistsAvailable;
            PlaylistManager.Instance.NetworkUnavailable += OnNetworkUnavailable;
            PlaylistManager.Instance.DiskSpaceLimitReached += OnDiskSpaceLimitReached;
            PlaybackManager.Instance.PlaybackError += OnPlaybackError;
            DownloadManager.Instance.DownloadCompleted += OnDownloadCompleted;
            DownloadManager.Instance.DownloadError += OnDownloadError;

            nowPlayingButton = this.CreateView<IImageButton>(delegate (IImageButton view) {
                // The button's starting visibility reflects the playback state only at creation;
                // after that, OnPlaybackStarted and SetPlayingButtonHidden change it.
                view.IsHidden = !PlaybackManager.Instance.IsPlaying;
                view.Image = WelbeBex.Xplat.UI.Image.FromBundle("now_playing").TintedImage(BrandColour.MediumGrey);
                view.Actioned += OnNowPlayingActioned;
            });
        }

        public override void PostViewDidLoadShared() {
            base.PostViewDidLoadShared();

            // At startup, an error is shown only when some playlists are not yet downloaded and
            // the network can't be reached under the user's cellular-download setting.
            bool undownloadedPlaylists = DatabaseManager.Instance.SelectUndownloadedPlaylists().Count > 0;
            if (undownloadedPlaylists && !Network.IsReachable(User.AuthenticatedUser.Client.EnableCellularDownloads)) {
                this.ShowDownloadError();
            }
        }

        public override void ViewDidAppearShared(bool animated) {
            base.ViewDidAppearShared(animated);

            // App.Instance.AutoPlaybackStarted limits auto playback to the app instance, not to
            // this window, and it is set only once the delayed callback runs.
            if (!App.Instance.AutoPlaybackStarted) {
                Async.DoAfter(3, delegate {
                    App.Instance.AutoPlaybackStarted = true;
                    // Auto playback is skipped if the user has already started playing something
                    // during the delay.
                    if (!PlaybackManager.Instance.IsPlaying) {
                        PlayAllPlaylist pap = new PlayAllPlaylist();

                        // An empty "play all" list starts nothing and adds no handler.
                        if (pap.Items.Count > 0) {
                            // Subscribed just before PlayPlaylist so the handler sees this start;
                            // OnPlaybackStarted removes itself, which makes it fire once.
                            PlaybackManager.Instance.PlaybackStarted += OnPlaybackStarted;

                            NowPlayingPlaylist npp = new NowPlayingPlaylist(pap.Name, pap.Items, true, true, true);
                            PlaybackManager.Instance.PlayPlaylist(npp);
                        }
                    }
                });
            }
        }

        public override void ViewDidUnloadShared() {
            base.ViewDidUnloadShared();

            PlaylistManager.Instance.NewPlaylistsAvailable -= OnNewPlaylistsAvailable;
            PlaylistManager.Instance.NetworkUnavailable -= OnNetworkUnavailable;
            PlaylistManager.Instance.DiskSpaceLimitReached -= OnDiskSpaceLimitReached;
            PlaybackManager.Instance.PlaybackError -= OnPlaybackError;
            DownloadManager.Instance.DownloadCompleted -= OnDownloadCompleted;
            DownloadManager.Instance.DownloadError -= OnDownloadError;

            // Only the button's handler needs this null check; the manager handlers above are
            // removed unconditionally.
            if (nowPlayingButton != null) {
                nowPlayingButton.Actioned -= OnNowPlayingActioned;
            }
        }

        public void SetPlayingButtonHidden(bool hidden) {
            nowPlayingButton.IsHidden = hidden;
        }

        private void OnPlaybackStarted(object sender, PlaybackManager.PlaybackStateChangedEventArgs e) {
            // Removes itself first, so later playback starts don't reach this handler.
            PlaybackManager.Instance.PlaybackStarted -= OnPlaybackStarted;
            SetPlayingButtonHidden(false);
        }

        public ViewController GetController(MenuItem forMenuItem, bool canCache) {
            ViewController controller = null;
            // With canCache false, a new controller is always built; with canCache true, a cached
            // one is returned if present. A menu item with no case leaves controller null, which
            // is returned and never cached.
            if (!canCache || !controllerCache.TryGetValue(forMenuItem, out controller)) {
                switch (forMenuItem) {
                    case MenuItem.Playlists:
                        controller = new PlaylistListController();
                        break;
                    case MenuItem.Songs:
                        controller = new SongListController();
                        break;
                    case MenuItem.Genres:
                        controller = new GenreListController();
                        break;
                    case MenuItem.Favourites:
                        controller = new FavouriteSongsController();
                        break;
                    case MenuItem.Artists:
                        controller = new ArtistListController();
                        break;
                    case MenuItem.Albums:
                        controller = new AlbumListController();
                        break;
                    case MenuItem.BPM:
                        controller = new BPMListController();
                        break;
                    case MenuItem.Skipped:
                        controller = new SkippedSongsController();
                        break;
                    case MenuItem.Account:
                        controller = new AccountController();
                        break;
                    case MenuItem.Downloads:
                        controller = new DownloadsController();
                        break;
                    case MenuItem.Preferences:
                        controller = new PreferencesController();
                        break;
                    case MenuItem.Contact:
                        controller = new ContactController();
                        break;
                    case MenuItem.About:
                        controller = new AboutController();
                        break;
                }

                if (controller != null && canCache) {
                    controllerCache[forMenuItem] = controller;
                }
            }

            return controller;
        }

        public void SwitchToMenuItem(MenuItem item) {
            // Passing false builds a fresh controller on every menu switch, so the previous
            // controller's state is not reused.
            ViewController newController = this.GetController(item, false);
            if (newController != null) {
                CloseMenu();
                this.SwitchToController(newController);
            }
            else {
                new Alert {
                    Title = "TODO!",
                    PrimaryButton = "OK",
                }.Open(this);
            }
        }

        #region Event handlers

        private void OnNewPlaylistsAvailable(object sender, PlaylistManager.NewPlaylistsAvailableEventArgs e) {
            // HasBeenLaunched is read in ViewDidLoadShared, before it is set there.
            if (!isFirstLaunch) { // Prevents it from showing up on first App launch
                // Sums the file sizes of undownloaded items across all non-aggregate new
                // playlists; aggregate playlists add nothing to the total.
                long downloadSize = 0;
                foreach (SubscriptionPlaylist playlist in e.NewPlaylists) {
                    if (!playlist.IsAggregate) {
                        foreach (IAudioMedia item in playlist.Items) {
                            if (item is IUndownloadedSubscriptionAudioMedia) {
                                // The cast needs every IUndownloadedSubscriptionAudioMedia item to
                                // derive from BaseSubscriptionAudioMedia, otherwise it throws
                                // InvalidCastException.
                                downloadSize += ((BaseSubscriptionAudioMedia)item).FileSize;
                            }
                        }
                    }
                }

                // No alert appears when nothing needs downloading, including when every new
                // playlist is aggregate.
                if (downloadSize > 0) {
                    // Manager events may arrive on any thread, so each alert in these handlers is
                    // built inside Async.DoOnMain.
                    Async.DoOnMain(delegate {
                        string alertMessage;

                        // Network reachability is checked when the alert is built, not when the
                        // event arrived, so the message matches the state at display time.
                        if (!Network.IsReachable(User.AuthenticatedUser.Client.EnableCellularDownloads)) {
                            alertMessage = Strings.NewMusicAlertMessageNoNetwork;
                        }
                        else {
                            alertMessage = Strings.NewMusicAlertMessagePrompt;
                        }

                        new Alert() {
                            // Bytes become whole megabytes by truncation: 157,286,400 / 1024 /
                            // 1024 = 150, and 1,572,864 bytes (1.5 MB) shows as 1.
                            Title = string.Format(Strings.NewMusicAlertTitle, (int)(downloadSize / 1024f / 1024f)),
                            Message = alertMessage,
                            PrimaryButton = Strings.NewMusicButtonTitle,
                            SecondaryButtons = new Alert.Button[] { Strings.CloseButtonTitle },
                            Closed = (int button) => {
                                // Only the primary button (index 0) opens Downloads; the close
                                // button does nothing more.
                                if (button == 0) {
                                    SwitchToMenuItem(MenuItem.Downloads);
                                }
                            }
                        }.Open(this);
                    });
                }
            }
        }

        private void OnNetworkUnavailable(object sender, EventArgs e) {
            Async.DoOnMain(delegate {
                // Uses the same download error display as the startup check in
                // PostViewDidLoadShared.
                this.ShowDownloadError();
            });
        }

        private void OnDiskSpaceLimitReached(object sender, EventArgs e) {
            Async.DoOnMain(delegate {
                new Alert() {
                    Title = Strings.DiskSpaceLimitReachedAlertTitle,
                    Message = Strings.DiskSpaceLimitReachedAlertMessage,
                    PrimaryButton = Strings.OKButtonLabel,
                    Cancellable = true
                }.Open(this);
            });
        }

        private void OnDownloadCompleted(object sender, EventArgs e) {
            Async.DoOnMain(delegate {
                new Alert() {
                    Title = Strings.DownloadCompleteAlertTitle,
                    Message = Strings.DownloadCompleteAlertMessage,
                    PrimaryButton = Strings.OKButtonLabel,
                    Cancellable = true
                }.Open(this);
            });
        }

        private void OnDownloadError(object sender, ErrorEventArgs e) {
            Async.DoOnMain(delegate {
                new Alert() {
                    Title = Strings.DownloadErrorAlertTitle,
                    Message = e.Message,
                    PrimaryButton = Strings.OKButtonLabel
                }.Open(this);
            });
        }

        private void OnPlaybackError(object sender, ErrorEventArgs e) {
            Async.DoOnMain(delegate {
                new Alert() {
                    Title = Strings.PlaybackErrorAlertTitle,
                    Message = e.Message,
                    PrimaryButton = Strings.OKButtonLabel
                }.Open(this);
            });
        }

        private void OnNowPlayingActioned(object sender, EventArgs e) {
            // Pushes onto this window's own NavigationController, not onto listController, so the
            // middle column's list stack is left unchanged.
            this.NavigationController.PushPlaybackController(true);
        }

        #endregion
    }
}
