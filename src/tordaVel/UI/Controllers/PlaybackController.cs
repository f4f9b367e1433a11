/*
 * Builds and runs the full playback screen: ViewDidLoadShared creates the platform-neutral
 * subviews and subscribes to playback, system-volume and debug-mode events, then ViewDidLoadNative
 * places those same subviews into nested WPF grids, so it relies on the fields the shared step has
 * already assigned. Playback events are posted to the main thread and rebind labels, images, the
 * seek slider and the artwork. The compressor settings panel is built lazily on the first
 * settings-button press, and its views stay null until then. ViewDidUnloadShared disposes the
 * artwork and detaches every handler attached by the other lifecycle methods, including the
 * compressor ones when those views exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Xaml;
using MahApps.Metro.Controls;
using tordaVel.Audio;
using tordaVel.Models;
using tordaVel.UI.Views;
using WelbeBex.Icons;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using static WelbeBex.Xplat.Async;
using Image = WelbeBex.Xplat.UI.Image;
using Label = tordaVel.UI.Views.Label;
using ToggleSwitch = tordaVel.UI.Views.ToggleSwitch;

namespace tordaVel.UI.Controllers {

   /// <summary>
   /// Holds two groups of subviews: the always-present playback views, and the compressor settings
   /// views, which are created only once the settings flyout is first requested and are guarded by
   /// settingsViewCreated.
   /// </summary>
   public class PlaybackController: ViewController {

#region Subviews

      /// <summary>
      /// MahApps Flyout that slides up from the bottom of the hosting MetroWindow. It is null until
      /// CreateSettingsView runs, so PresentSettings must only be called after that.
      /// </summary>
      private Flyout settingsView;
      /// <summary>
      /// Set only at the very end of CreateSettingsView. OnSettingsButtonActioned also checks it,
      /// so the compressor views and the flyout are each built exactly once.
      /// </summary>
      private bool settingsViewCreated;

      /// <summary>
      /// These ticker labels are created in ViewDidLoadShared, but ViewDidLoadNative parents them
      /// into a stack panel in the main window rather than into this controller's own view.
      /// </summary>
      private TickerLabel trackArtistLabel;
      private TickerLabel trackTitleLabel;
      private TickerLabel trackAlbumLabel;

      /// <summary>
      /// Shows the same image as coverArtView, enlarged and blurred behind the foreground.
      /// BindArtwork clears it to null when there is no media.
      /// </summary>
      private IImageView backgroundView;
      private IImageView coverArtView;
      /// <summary>
      /// Shares the cover-art grid cell and is drawn on top of the artwork. TogglePlayPauseOverlay
      /// changes only its opacity, never its visibility.
      /// </summary>
      private IImageButton playPauseOverlay;

      private ILabel trackCountLabel;
      private ILabel elapsedTimeLabel;
      /// <summary>
      /// Holds the elapsed fraction of the track, from 0 to 1, as set by OnPlaybackPositionChanged.
      /// User drags pass that same fraction to PlaybackManager.Seek.
      /// </summary>
      private ISlider seekSlider;
      private ILabel remainingTimeLabel;

      private IImageButton repeatButton;
      private IImageButton settingsButton;
      private IImageButton shuffleButton;
      private IImageButton favouriteButton;
      private IImageButton skipButton;
      private IImageButton previousButton;
      private IImageButton playPauseButton;
      private IImageButton nextButton;

      /// <summary>
      /// Mirrors Host.SystemVolume in both directions. Each direction writes only when the values
      /// differ, so the two handlers do not echo each other endlessly.
      /// </summary>
      private ISlider volumeSlider;

      /// <summary>
      /// The compressor label, switch and slider fields are assigned in OnSettingsButtonActioned,
      /// which is why ViewDidUnloadShared null-checks each of them before detaching handlers.
      /// </summary>
      private ILabel compressorOnOffLabel;
      private IToggleSwitch compressorOnOffSwitch;
      private ILabel compressorThresholdLabel;
      private ISlider compressorThresholdSlider;
      private ILabel compressorRatioLabel;
      private ISlider compressorRatioSlider;
      private ILabel compressorAttackLabel;
      private ISlider compressorAttackSlider;
      private ILabel compressorReleaseLabel;
      private ISlider compressorReleaseSlider;
      private ILabel compressorOutputGainLabel;
      private ISlider compressorOutputGainSlider;

#endregion

#region View creation

      /// <summary>
      /// Lays out the whole native view tree. The main grid has a star-sized artwork row and a
      /// fixed 100-pixel control row, and each subview is positioned with Grid.SetRow and
      /// Grid.SetColumn inside its AsNative callback.
      /// </summary>
      public override void ViewDidLoadNative() {
         base.ViewDidLoadNative();

         // Create song info views
         var artistTitleAlbumLayout = App.Instance.MainWindow.FindDescendant<StackPanel>("ArtistTitleAlbum");
         // The stack panel is looked up by name in the main window's visual tree, so the track
         // text appears in the window chrome, outside this controller's view.
         artistTitleAlbumLayout.VerticalAlignment = VerticalAlignment.Center;
         // The labels are added in the order artist, title, album, which fixes their top-to-bottom
         // order in the stack panel. All three get the same vertical padding.
         trackArtistLabel.AsNative<XLabel>(view => {
            view.Padding = new Thickness(0, 2, 0, 1);
            artistTitleAlbumLayout.Children.Add(view);
         });
         trackTitleLabel.AsNative<XLabel>(view => {
            view.Padding = new Thickness(0, 2, 0, 1);
            artistTitleAlbumLayout.Children.Add(view);
         });
         trackAlbumLabel.AsNative<XLabel>(view => {
            view.Padding = new Thickness(0, 2, 0, 1);
            artistTitleAlbumLayout.Children.Add(view);
         });

         // Create main layout
         var mainLayout = new LayoutGrid {
            Background = Colour.White,
            RowDefinitions = {
               new RowDefinition {
                  Height = new GridLength(1, GridUnitType.Star),
               },
               new RowDefinition {
                  Height = new GridLength(100),
               },
            },
         };
         // Attaches the root grid to this controller's native container. All later grids hang
         // below it.
         View.AsNative<XContainerView>().Children.Add(mainLayout);

         // Create artwork layout
         var artworkLayout = new LayoutGrid {
            ClipToBounds = true,
         };
         // ClipToBounds on this grid hides the background image, which is pushed 200 pixels past
         // every edge by its negative margin below.
         Grid.SetRow(artworkLayout, 0);
         mainLayout.Children.Add(artworkLayout);

         // Create artwork background
         backgroundView.AsNative<XImageView>(view => {
            view.BackgroundColour = BrandColour.DarkGrey;
            // The negative margin grows the image 200 pixels beyond each side. The Gaussian blur's
            // faded edges then land outside the clipped area, and only the evenly blurred centre
            // stays visible.
            view.Margin = new Thickness(-200);
            view.Effect = new BlurEffect {
               Radius = 200,
               KernelType = KernelType.Gaussian,
               RenderingBias = RenderingBias.Quality,
            };
            artworkLayout.Children.Add(view);
         });

         // Create artwork foreground
         var artworkForegroundLayout = new LayoutGrid {
            RowDefinitions = {
               new RowDefinition {
                  // The foreground rows are a 90-pixel header, a star-sized cover-art row and a
                  // 40-pixel footer. The header's own rows of 20, 20 and 50 add up to exactly 90.
                  Height = new GridLength(90)
               },
               new RowDefinition {
                  Height = new GridLength(1, GridUnitType.Star)
               },
               new RowDefinition {
                  Height = new GridLength(40)
               },
            },
         };
         // No row is set, so the foreground spans the whole artwork grid. Because it is added
         // after the background, it draws above it.
         artworkLayout.Children.Add(artworkForegroundLayout);

         // Create artwork foreground header
         var artworkForegroundHeader = new LayoutGrid {
            Background = Colour.White.WithAlpha(0.8),
            RowDefinitions = {
               new RowDefinition {
                  Height = new GridLength(20),
               },
               new RowDefinition {
                  Height = new GridLength(20),
               },
               new RowDefinition {
                  Height = new GridLength(50),
               },
            },
            ColumnDefinitions = {
               new ColumnDefinition {
                  // The header has three columns, 50, star and 50 pixels wide. The side columns
                  // hold the time labels and the repeat and shuffle buttons, and the centre holds
                  // the count, the seek slider and the settings button.
                  Width = new GridLength(50),
               },
               new ColumnDefinition {
                  Width = new GridLength(1, GridUnitType.Star),
               },
               new ColumnDefinition {
                  Width = new GridLength(50),
               },
            },
         };
         Grid.SetRow(artworkForegroundHeader, 0);
         artworkForegroundLayout.Children.Add(artworkForegroundHeader);

         // The track count sits alone in the top row, in the centre column.
         trackCountLabel.AsNative<XLabel>(view => {
            view.HorizontalAlignment = HorizontalAlignment.Center;
            view.Padding = new Thickness(0, 6, 0, 0);
            Grid.SetRow(view, 0);
            Grid.SetColumn(view, 1);
            artworkForegroundHeader.Children.Add(view);
         });

         // The elapsed label is right-aligned and the remaining label is left-aligned (their
         // gravity is set in ViewDidLoadShared). With this padding, both labels sit close to the
         // slider between them.
         elapsedTimeLabel.AsNative<XLabel>(view => {
            view.Padding = new Thickness(0, 0, 5, 0);
            Grid.SetRow(view, 1);
            Grid.SetColumn(view, 0);
            artworkForegroundHeader.Children.Add(view);
         });

         seekSlider.AsNative<XSlider>(view => {
            Grid.SetRow(view, 1);
            Grid.SetColumn(view, 1);
            artworkForegroundHeader.Children.Add(view);
         });

         remainingTimeLabel.AsNative<XLabel>(view => {
            view.Padding = new Thickness(5, 0, 0, 0);
            Grid.SetRow(view, 1);
            Grid.SetColumn(view, 2);
            artworkForegroundHeader.Children.Add(view);
         });

         // The bottom header row holds, from left to right, the repeat, settings and shuffle
         // buttons.
         repeatButton.AsNative<XImageButton>(view => {
            Grid.SetRow(view, 2);
            Grid.SetColumn(view, 0);
            artworkForegroundHeader.Children.Add(view);
         });

         settingsButton.AsNative<XImageButton>(view => {
            Grid.SetRow(view, 2);
            Grid.SetColumn(view, 1);
            artworkForegroundHeader.Children.Add(view);
         });

         shuffleButton.AsNative<XImageButton>(view => {
            Grid.SetRow(view, 2);
            Grid.SetColumn(view, 2);
            artworkForegroundHeader.Children.Add(view);
         });

         // Cover art layout
         var coverArtLayout = new LayoutGrid();
         // CoverArtLayoutUpdated runs on every layout pass and keeps the cover art square.
         coverArtLayout.LayoutUpdated += CoverArtLayoutUpdated;
         Grid.SetRow(coverArtLayout, 1);
         artworkForegroundLayout.Children.Add(coverArtLayout);

         coverArtView.AsNative(view => {
            // Only the artwork gets a 20-pixel inset. The overlay is added without a margin, so it
            // covers the whole cell.
            view.Margin = new Thickness(20);
            coverArtLayout.Children.Add(view);
         });
         playPauseOverlay.AsNative(view => {
            coverArtLayout.Children.Add(view);
         });

         // Create artwork foreground footer
         var artworkForegroundFooterLayout = new LayoutGrid {
            ColumnDefinitions = {
               new ColumnDefinition {
                  // The footer has two 80-pixel side columns, with favourite on the left and skip
                  // on the right. The star-sized middle column stays empty.
                  Width = new GridLength(80),
               },
               new ColumnDefinition {
                  Width = new GridLength(1, GridUnitType.Star),
               },
               new ColumnDefinition {
                  Width = new GridLength(80),
               },
            },
            Background = Colour.White.WithAlpha(0.8),
         };
         Grid.SetRow(artworkForegroundFooterLayout, 2);
         artworkForegroundLayout.Children.Add(artworkForegroundFooterLayout);

         favouriteButton.AsNative<XImageButton>(view => {
            Grid.SetColumn(view, 0);
            artworkForegroundFooterLayout.Children.Add(view);
         });
         skipButton.AsNative<XImageButton>(view => {
            Grid.SetColumn(view, 2);
            artworkForegroundFooterLayout.Children.Add(view);
         });

         // Create control layout
         var controlLayout = new LayoutGrid {
            Background = Colour.White,
            RowDefinitions = {
               new RowDefinition {
                  // The control grid has a star-sized row for the transport buttons and a 30-pixel
                  // row for the volume strip.
                  Height = new GridLength(1, GridUnitType.Star),
               },
               new RowDefinition {
                  Height = new GridLength(30),
               },
            },
         };
         Grid.SetRow(controlLayout, 1);
         mainLayout.Children.Add(controlLayout);

         // Create playback control layout
         var playbackControlLayout = new LayoutGrid {
            Width = 200,
            ColumnDefinitions = {
               new ColumnDefinition {
                  // The columns are 50, 100 and 50 pixels, which together equal the grid's
                  // explicit width of 200.
                  Width = new GridLength(50),
               },
               new ColumnDefinition {
                  Width = new GridLength(100),
               },
               new ColumnDefinition {
                  Width = new GridLength(50),
               },
            },
         };
         Grid.SetRow(playbackControlLayout, 0);
         controlLayout.Children.Add(playbackControlLayout);

         previousButton.AsNative<XImageButton>(view => {
            Grid.SetColumn(view, 0);
            playbackControlLayout.Children.Add(view);
         });
         playPauseButton.AsNative<XImageButton>(view => {
            // A 25-pixel margin on each side of the 100-pixel centre column leaves a 50-pixel-wide
            // play/pause button.
            view.Margin = new Thickness(25, 0, 25, 0);
            Grid.SetColumn(view, 1);
            playbackControlLayout.Children.Add(view);
         });
         nextButton.AsNative<XImageButton>(view => {
            Grid.SetColumn(view, 2);
            playbackControlLayout.Children.Add(view);
         });

         // Create volume layout
         var volumeLayout = new LayoutGrid {
            ColumnDefinitions = {
               new ColumnDefinition {
                  // The volume strip is a 40-pixel icon column, a star-sized slider column and a
                  // 40-pixel audio-route button column.
                  Width = new GridLength(40),
               },
               new ColumnDefinition {
                  Width = new GridLength(1, GridUnitType.Star),
               },
               new ColumnDefinition {
                  Width = new GridLength(40),
               },
            },
         };
         Grid.SetRow(volumeLayout, 1);
         controlLayout.Children.Add(volumeLayout);

         // The volume icon is only decorative and is not kept in a field.
         this.CreateView<XImageView>(view => {
            view.Width = 16;
            view.Height = 12;
            view.Margin = new Thickness(0, 0, 0, 12);
            view.Image = Icon.Image("volume", 16, BrandColour.Pink);
            Grid.SetColumn(view, 0);
            volumeLayout.Children.Add(view);
         });
         volumeSlider.AsNative<XSlider>(view => {
            Grid.SetColumn(view, 1);
            volumeLayout.Children.Add(view);
         });
         this.CreateView<XImageButton>(view => {
            view.ScaleMode = ImageScaleMode.Center;
            view.Width = 40;
            view.Height = 40;
            view.RenderTransform = new TranslateTransform {
               X = -1,
               Y = -10,
            };
            view.Image = Image.FromBundle("playback_route").TintedImage(BrandColour.Blue);
            view.HighlightedImage = Image.FromBundle("playback_route").TintedImage(BrandColour.Pink);
            // Opens the output-device context menu built by AudioRouteButtonActioned. This button
            // is not stored in a field.
            view.Actioned += AudioRouteButtonActioned;
            Grid.SetColumn(view, 2);
            volumeLayout.Children.Add(view);
         });
      }

#endregion

#region Subview callbacks

      /// <summary>
      /// Squares the cover art by setting its width to its actual height. Writing Width triggers
      /// another layout pass, but on that pass the values are equal and nothing happens. For
      /// example, with a height of 300 and a width of 280, the width becomes 300 and the artwork is
      /// requested again at size 300, because BindArtwork sizes its request from Width and Height.
      /// </summary>
      private void CoverArtLayoutUpdated(object sender, EventArgs e) {
         coverArtView.AsNative(view => {
            if (view.Width != view.ActualHeight) {
               // Force a rebind of the artwork to account for the new height
               view.Width = view.ActualHeight;
               BindArtwork(PlaybackManager.Instance.CurrentMedia);
            }
         });
      }

      /// <summary>
      /// A label left at Hidden still takes its line in the stack panel. Switching it to Collapsed
      /// removes that line, so a lone title stays vertically centred. OnMediaChanged calls this
      /// after setting IsHidden on the artist and album labels.
      /// </summary>
      private void TrackTitleAlbumViewsBound() {
         if (trackArtistLabel.Visibility == Visibility.Hidden) {
            trackArtistLabel.Visibility = Visibility.Collapsed;
         }
         if (trackAlbumLabel.Visibility == Visibility.Hidden) {
            trackAlbumLabel.Visibility = Visibility.Collapsed;
         }
      }

      /// <summary>
      /// Requests artwork at the larger of the cover view's width and height, then puts the
      /// returned image into both the cover and the blurred background. With null media, the cover
      /// shows the default artwork and the background is emptied.
      /// </summary>
      private void BindArtwork(IAudioMedia media) {
         if (media != null) {
            media.GetArtwork(Math.Max(coverArtView.Width, coverArtView.Height), false, (image, source) => {
               coverArtView.Image = image;
               backgroundView.Image = image;
            });
         } else {
            coverArtView.Image = Artwork.Default;
            backgroundView.Image = null;
         }
      }

      /// <summary>
      /// Animates only opacity. The duration is 1000 ms only when hiding with animation; showing,
      /// or hiding with animated false, takes 0 ms. For example, (false) fades out over one second,
      /// (true) appears at once, and (false, false) vanishes at once.
      /// </summary>
      private void TogglePlayPauseOverlay(bool visible, bool animated = true) {
         playPauseOverlay.AsNative().BeginAnimation(UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation {
            To = visible ? 1 : 0,
            Duration = new Duration(
               TimeSpan.FromMilliseconds(animated && !visible ? 1000.0 : 0.0)
            ),
         });
      }

      /// <summary>
      /// The compressor label, switch and slider fields must already be assigned before this runs,
      /// because it only positions them. The cast assumes the hosting window is a MetroWindow,
      /// whose Flyouts collection receives the new flyout.
      /// </summary>
      private void CreateSettingsView() {
         if (!settingsViewCreated) {
            settingsView = new Flyout {
               Position = Position.Bottom,
               Width = 400,
               Height = 480,
            };
            ((MetroWindow)Window.GetWindow(View.AsNative())).Flyouts.Items.Add(settingsView);

            var settingsContainerView = new XContainerView {
               Background = Colour.White.WithAlpha(0.1),
               Margin = new Thickness(15),
            };
            settingsView.Content = settingsContainerView;

            var controlLayout = new LayoutGrid {
               Margin = new Thickness(15),
               ClipToBounds = true,
               RowDefinitions = {
                  new RowDefinition {
                     // The settings grid has twelve rows: the on/off row, the presets row, then
                     // five pairs of a 25-pixel label row and a 40-pixel slider row. Those pairs
                     // fill rows 2 to 11 for threshold, ratio, attack, release and output gain.
                     Height = new GridLength(40),
                  },
                  new RowDefinition {
                     Height = new GridLength(30),
                  },
                  new RowDefinition {
                     Height = new GridLength(25),
                  },
                  new RowDefinition {
                     Height = new GridLength(40),
                  },
                  new RowDefinition {
                     Height = new GridLength(25),
                  },
                  new RowDefinition {
                     Height = new GridLength(40),
                  },
                  new RowDefinition {
                     Height = new GridLength(25),
                  },
                  new RowDefinition {
                     Height = new GridLength(40),
                  },
                  new RowDefinition {
                     Height = new GridLength(25),
                  },
                  new RowDefinition {
                     Height = new GridLength(40),
                  },
                  new RowDefinition {
                     Height = new GridLength(25),
                  },
                  new RowDefinition {
                     Height = new GridLength(40),
                  },
               },
            };
            settingsContainerView.Children.Add(controlLayout);

            // The on/off row has a star-sized label column and a 50-pixel column for the
            // 47-pixel-wide switch.
            var compressorOnOffLayout = new LayoutGrid {
               ColumnDefinitions = {
                  new ColumnDefinition {
                     Width = new GridLength(1, GridUnitType.Star),
                  },
                  new ColumnDefinition {
                     Width = new GridLength(50),
                  }
               }
            };
            Grid.SetRow(compressorOnOffLayout, 0);
            controlLayout.Children.Add(compressorOnOffLayout);

            compressorOnOffLabel.AsNative<XLabel>(view => {
               view.Padding = new Thickness(0, 3, 0, 0);
               view.VerticalContentAlignment = VerticalAlignment.Top;
               view.TextColour = Colour.White;
               Grid.SetColumn(view, 0);
               compressorOnOffLayout.Children.Add(view);
            });
            compressorOnOffSwitch.AsNative<ToggleSwitch>(view => {
               view.Width = 47;
               Grid.SetColumn(view, 1);
               compressorOnOffLayout.Children.Add(view);
            });

            var presetsLayout = new LayoutGrid();
            Grid.SetRow(presetsLayout, 1);
            controlLayout.Children.Add(presetsLayout);

            // Holds the position of the user preset whose key matches the saved key. If no preset
            // matches, it stays -1, and the player-default radio below is checked instead.
            var index = -1;
            var i = 0;
            // Adds one auto-width column and one radio button per user preset. Each button's Tag
            // is its array position, which CompressorSettingsPresetChanged uses as an index.
            foreach (var aSettingsPreset in User.AuthenticatedUser.AudioCompressorSettings) {
               presetsLayout.ColumnDefinitions.Add(new ColumnDefinition {
                  Width = new GridLength(1, GridUnitType.Auto),
               });
               var radioButton = new RadioButton {
                  Tag = i,
                  GroupName = "SettingsPresets",
                  VerticalAlignment = VerticalAlignment.Top,
                  Margin = new Thickness(0, 0, 10, 0),
                  Content = aSettingsPreset.AppSettingsLabel,
               };
               // If several presets share the saved key, index ends up holding the last match.
               if (aSettingsPreset.Key == Settings.AudioCompressorSettingsKey) {
                  index = i;
                  // Checked is set before the Checked handler is attached on the next line, so
                  // preselecting a radio does not reapply its preset to the compressor.
                  radioButton.IsChecked = aSettingsPreset.Key == Settings.AudioCompressorSettingsKey;
               }
               radioButton.Checked += CompressorSettingsPresetChanged;
               Grid.SetColumn(radioButton, i);
               presetsLayout.Children.Add(radioButton);

               i++;
            }
            // The player-default option takes one extra column after the user presets, at column
            // i, which equals the preset count.
            presetsLayout.ColumnDefinitions.Add(new ColumnDefinition {
               Width = new GridLength(1, GridUnitType.Auto),
            });
            // Its Tag of -1 fails the bounds check in CompressorSettingsPresetChanged, so that
            // method falls back to AudioCompressorSettings.PlayerDefault.
            var playerDefaultButton = new RadioButton {
               Tag = -1,
               GroupName = "SettingsPresets",
               VerticalAlignment = VerticalAlignment.Top,
               Content = AudioCompressorSettings.PlayerDefault.AppSettingsLabel,
               IsChecked = index == -1,
            };
            playerDefaultButton.Checked += CompressorSettingsPresetChanged;
            Grid.SetColumn(playerDefaultButton, i);
            presetsLayout.Children.Add(playerDefaultButton);

            // Each compressor label goes in an even row and its slider in the odd row below it.
            // This pattern repeats for the five settings.
            compressorThresholdLabel.AsNative<XLabel>(view => {
               view.TextColour = Colour.White;
               Grid.SetRow(view, 2);
               controlLayout.Children.Add(view);
            });
            compressorThresholdSlider.AsNative<XSlider>(view => {
               Grid.SetRow(view, 3);
               controlLayout.Children.Add(view);
            });

            compressorRatioLabel.AsNative<XLabel>(view => {
               view.TextColour = Colour.White;
               Grid.SetRow(view, 4);
               controlLayout.Children.Add(view);
            });
            compressorRatioSlider.AsNative<XSlider>(view => {
               Grid.SetRow(view, 5);
               controlLayout.Children.Add(view);
            });

            compressorAttackLabel.AsNative<XLabel>(view => {
               view.TextColour = Colour.White;
               Grid.SetRow(view, 6);
               controlLayout.Children.Add(view);
            });
            compressorAttackSlider.AsNative<XSlider>(view => {
               Grid.SetRow(view, 7);
               controlLayout.Children.Add(view);
            });

            compressorReleaseLabel.AsNative<XLabel>(view => {
               view.TextColour = Colour.White;
               Grid.SetRow(view, 8);
               controlLayout.Children.Add(view);
            });
            compressorReleaseSlider.AsNative<XSlider>(view => {
               Grid.SetRow(view, 9);
               controlLayout.Children.Add(view);
            });

            compressorOutputGainLabel.AsNative<XLabel>(view => {
               view.TextColour = Colour.White;
               Grid.SetRow(view, 10);
               controlLayout.Children.Add(view);
            });
            compressorOutputGainSlider.AsNative<XSlider>(view => {
               Grid.SetRow(view, 11);
               controlLayout.Children.Add(view);
            });

            // The flag is set only after every view has been added, so the method builds the panel
            // just once.
            settingsViewCreated = true;
         }
      }

      private void PresentSettings() {
         // Assumes CreateSettingsView has already run. Otherwise settingsView is still null.
         settingsView.IsOpen = true;
      }

      private void CompressorSettingsPresetChanged(object sender, RoutedEventArgs e) {
         // Reads the preset position from the radio button's Tag, which is -1 for the player
         // default, and passes it to the integer overload.
         CompressorSettingsPresetChanged((int)((RadioButton)sender).Tag);
      }

      private void BindSeekSlider() {
         // The seek slider is enabled only in debug mode and only while there is current media.
         // OnMediaChanged and OnDebugModeChanged call this again whenever either condition
         // changes.
         seekSlider.AsNative().IsEnabled = App.Instance.DebugModeEnabled &&
                                           PlaybackManager.Instance.CurrentMedia != null;
      }

      /// <summary>
      /// Builds a fresh context menu on every press, with one checkable item per active output
      /// device. The current device is ticked by comparing DeviceID values. Clicking a different
      /// device switches AudioManager to it; clicking the ticked one does nothing.
      /// </summary>
      private void AudioRouteButtonActioned(object sender, EventArgs e) {
         var contextMenu = new ContextMenu {
            HasDropShadow = false,
            Padding = new Thickness(4, 0, 4, 2),
            PlacementTarget = (FrameworkElement)sender,
         };
         // The current device is captured when the menu is built, so the Click handlers compare
         // against the device that was current when the menu opened.
         var currentDevice = Audio.AudioManager.Instance.CurrentDevice;
         foreach (var aDevice in Audio.AudioManager.Instance.ActiveDevices) {
            var deviceItem = new System.Windows.Controls.MenuItem {
               Header = aDevice.FriendlyName,
               IsCheckable = true,
               IsChecked = currentDevice.DeviceID == aDevice.DeviceID,
            };
            deviceItem.Click += (a, b) => {
               if (currentDevice.DeviceID != aDevice.DeviceID) {
                  Audio.AudioManager.Instance.CurrentDevice = aDevice;
               }
            };
            contextMenu.Items.Add(deviceItem);
         }
         // With no active devices, a single item showing the no-outputs text is added, so the menu
         // never opens empty.
         if (contextMenu.Items.Count == 0) {
            contextMenu.Items.Add(new System.Windows.Controls.MenuItem {
               Header = Strings.PlaybackNoAudioOutputsAvailable,
            });
         }
         contextMenu.IsOpen = true;
      }

#endregion

#region Lifecycle

      /// <summary>
      /// Subscribes to events and creates every always-present subview. Each subscription made here
      /// has a matching detach in ViewDidUnloadShared.
      /// </summary>
      public override void ViewDidLoadShared() {
         base.ViewDidLoadShared();

         PlaybackManager.Instance.PlaybackStarted += OnPlaybackStarted;
         PlaybackManager.Instance.PlaybackPaused += OnPlaybackPaused;
         PlaybackManager.Instance.MediaChanged += OnMediaChanged;
         PlaybackManager.Instance.PositionChanged += OnPlaybackPositionChanged;
         (Bootstrapper.HostInfo as ITordaVelHostInfo).SystemVolumeChanged += OnSystemVolumeChanged;
         App.Instance.DebugModeChanged += OnDebugModeChanged;

         trackArtistLabel = this.CreateView<TickerLabel>(view => {
            view.HorizontalGravity = HorizontalGravity.Center;
            view.Font = BrandFont.ProximaNovaRegular(13);
            // The artist and album colours depend on the form factor: dark text on phones, white
            // elsewhere. The title is always blue.
            view.TextColour = Host.IsPhoneFormFactor ? BrandColour.DarkText : Colour.White;
         });
         trackTitleLabel = this.CreateView<TickerLabel>(view => {
            view.HorizontalGravity = HorizontalGravity.Center;
            view.Font = BrandFont.ProximaNovaBold(13);
            view.TextColour = BrandColour.Blue;
         });
         trackAlbumLabel = this.CreateView<TickerLabel>(view => {
            view.HorizontalGravity = HorizontalGravity.Center;
            view.Font = BrandFont.ProximaNovaRegular(13);
            view.TextColour = Host.IsPhoneFormFactor ? BrandColour.DarkText : Colour.White;
         });

         backgroundView = this.CreateView<IImageView>(view => {
            view.BackgroundColour = BrandColour.DarkGrey;
            view.ScaleMode = ImageScaleMode.AspectFit;
         });
         coverArtView = this.CreateView<IImageView>(view => {
            view.ScaleMode = ImageScaleMode.AspectFit;
         });
         playPauseOverlay = this.CreateView<IImageButton>(view => {
            view.BackgroundColour = Colour.Black.WithAlpha(0.25);
            view.ScaleMode = ImageScaleMode.Center;
            // The overlay's initial image reflects whether playback is already running when the
            // view is created. Later changes come from OnPlaybackStarted and OnPlaybackPaused.
            view.Image = PlaybackManager.Instance.IsPlaying ? pauseImageLarge : playImageLarge;
            view.Actioned += OnPlayPauseButtonActioned;
         });

         trackCountLabel = this.CreateView<tordaVel.UI.Views.Label>(view => {
            view.HorizontalGravity = HorizontalGravity.Center;
            view.Font = BrandFont.ProximaNovaBold(13);
         });
         elapsedTimeLabel = this.CreateView<tordaVel.UI.Views.Label>(view => {
            view.HorizontalGravity = HorizontalGravity.Right;
            view.Font = BrandFont.ProximaNovaBold(13);
         });
         remainingTimeLabel = this.CreateView<tordaVel.UI.Views.Label>(view => {
            view.HorizontalGravity = HorizontalGravity.Left;
            view.Font = BrandFont.ProximaNovaBold(13);
         });
         seekSlider = this.CreateView<ISlider>(view => {
            view.ValueChanged += OnSeekSliderValueChanged;
         });
         // Must come after seekSlider is assigned on the lines just above, because it reads that
         // field.
         BindSeekSlider();
         repeatButton = this.CreateView<IImageButton>(view => {
            // Repeat, favourite and skip are hidden according to flags on the authenticated user's
            // client.
            view.IsHidden = User.AuthenticatedUser.Client.DisableRepeat;
            // The initial image comes from PlaybackManager.IsRepeatModeActive, while
            // OnRepeatButtonActioned later picks the image from Settings.RepeatEnabled.
            view.Image = PlaybackManager.Instance.IsRepeatModeActive ? repeatImageHighlighted : repeatImage;
            view.Actioned += OnRepeatButtonActioned;
         });
         settingsButton = this.CreateView<IImageButton>(view => {
            view.IsHidden = !App.Instance.DebugModeEnabled;
            view.Image = Icon.Image("sliders-h", 20, BrandColour.LightGrey);
            view.Actioned += OnSettingsButtonActioned;
         });
         shuffleButton = this.CreateView<IImageButton>(view => {
            view.Image = PlaybackManager.Instance.IsShuffleModeActive ? shuffleImageHighlighted : shuffleImage;
            view.Actioned += OnShuffleButtonActioned;
         });

         favouriteButton = this.CreateView<IImageButton>(view => {
            view.IsHidden = User.AuthenticatedUser.Client.DisableFavouritePlaylist;
            view.Image = Image.FromBundle("playback_favourite").TintedImage(BrandColour.LightGrey);
            view.Actioned += OnFavouriteButtonActioned;
         });
         skipButton = this.CreateView<IImageButton>(view => {
            view.IsHidden = User.AuthenticatedUser.Client.DisableSkippedPlaylist;
            view.Image = Image.FromBundle("playback_skip").TintedImage(BrandColour.LightGrey);
            view.Actioned += OnSkipButtonActioned;
         });

         previousButton = this.CreateView<IImageButton>(view => {
            view.Image = Icon.Image("backward", 30, BrandColour.LightGrey);
            // The highlighted image is derived by tinting the normal one pink. The next button
            // does the same.
            view.HighlightedImage = view.Image.TintedImage(BrandColour.Pink);
            view.Actioned += OnPreviousButtonActioned;
         });
         playPauseButton = this.CreateView<IImageButton>(view => {
            // Always starts with the play images. ViewWillAppearShared and the playback events
            // switch them to match the real state.
            view.Image = playImage;
            view.HighlightedImage = playImageHighlighted;
            view.Actioned += OnPlayPauseButtonActioned;
         });
         nextButton = this.CreateView<IImageButton>(view => {
            view.Image = Icon.Image("forward", 30, BrandColour.LightGrey);
            view.HighlightedImage = view.Image.TintedImage(BrandColour.Pink);
            view.Actioned += OnNextButtonActioned;
         });

         volumeSlider = this.CreateView<ISlider>(view => {
            // Seeds the slider from the host volume before its ValueChanged handler is attached on
            // the next line.
            view.Value = Host.SystemVolume;
            view.ValueChanged += OnVolumeSliderValueChanged;
         });
      }

      public override void PostViewDidLoadShared() {
         base.PostViewDidLoadShared();

         // Clear artwork
         if (!Host.IsPhoneFormFactor) {
            // Clears the artwork, which shows the default cover and empties the background. The
            // phone branch below repeats the same call after a delay.
            BindArtwork(null);
         } else {
            // For some uknown reason, the coverArtView may not be properly measured by the time
            // the artwork is set, so here there is an extra attempt to clear the artwork after a
            // short delay
            DoAfter(0.1, () => BindArtwork(null));
         }
      }

      public override void ViewWillAppearShared(bool animated) {
         base.ViewWillAppearShared(animated);

         // Hide the mini player button
         App.Instance.MainWindowController.SetPlayingButtonHidden(true);

         // The state is rebound only when both a playlist and media are current. Otherwise the
         // views keep whatever they last showed.
         if (PlaybackManager.Instance.CurrentPlaylist != null && PlaybackManager.Instance.CurrentMedia != null) {
            // Ensure the playPauseButton shows the correct state
            playPauseButton.Image = PlaybackManager.Instance.IsPlaying ? pauseImage : playImage;
            playPauseButton.HighlightedImage = PlaybackManager.Instance.IsPlaying ? pauseImageHighlighted : playImageHighlighted;

            // There a race condition where the Position value has not been set when the playback has moved to the next item
            // which causes the player view the restart the seek slider. Delaying this to the next run loop is a temporary
            // fix to avoid this
            DoAfter(0.1, () => OnMediaChanged(this, new PlaybackManager.PlaybackStateChangedEventArgs(
               PlaybackManager.Instance.CurrentPlaylist,
               PlaybackManager.Instance.CurrentMedia,
               PlaybackManager.Instance.CurrentMediaIsJukeboxRequest)));

            // Hide the play/pause overlay after a short delay if playing
            DoAfter(1.0, () => {
               // The playing state is checked again when the delayed call fires, because playback
               // may have been paused during that second.
               if (PlaybackManager.Instance.IsPlaying) {
                  TogglePlayPauseOverlay(false);
               }
            });
         }
      }

      public override void ViewWillDisappearShared(bool animated) {
         base.ViewWillDisappearShared(animated);

         if (PlaybackManager.Instance.CurrentMedia != null) {
            // Uses a null-conditional call here, so a missing MainWindowController is tolerated
            // when the view disappears.
            App.Instance.MainWindowController?.SetPlayingButtonHidden(false);
         }
      }

      public override void ViewDidUnloadShared() {
         // Disposes the current artwork images before the handlers are detached.
         coverArtView.Image?.Dispose();
         backgroundView.Image?.Dispose();

         PlaybackManager.Instance.PlaybackStarted -= OnPlaybackStarted;
         PlaybackManager.Instance.PlaybackPaused -= OnPlaybackPaused;
         PlaybackManager.Instance.MediaChanged -= OnMediaChanged;
         PlaybackManager.Instance.PositionChanged -= OnPlaybackPositionChanged;
         (Bootstrapper.HostInfo as ITordaVelHostInfo).SystemVolumeChanged -= OnSystemVolumeChanged;
         App.Instance.DebugModeChanged -= OnDebugModeChanged;
         playPauseOverlay.Actioned -= OnPlayPauseButtonActioned;

         seekSlider.ValueChanged -= OnSeekSliderValueChanged;
         repeatButton.Actioned -= OnRepeatButtonActioned;
         settingsButton.Actioned -= OnSettingsButtonActioned;
         shuffleButton.Actioned -= OnShuffleButtonActioned;

         favouriteButton.Actioned -= OnFavouriteButtonActioned;
         skipButton.Actioned -= OnSkipButtonActioned;

         previousButton.Actioned -= OnPreviousButtonActioned;
         playPauseButton.Actioned -= OnPlayPauseButtonActioned;
         nextButton.Actioned -= OnNextButtonActioned;

         volumeSlider.ValueChanged -= OnVolumeSliderValueChanged;

         // The compressor views exist only if the settings flyout was opened at least once, hence
         // these null checks.
         if (compressorOnOffSwitch != null) {
            compressorOnOffSwitch.ValueChanged -= OnCompressorOnOffSwitchValueChanged;
         }

         if (compressorThresholdSlider != null) {
            compressorThresholdSlider.ValueChanged -= OnCompressorSliderValueChanged;
         }
         if (compressorRatioSlider != null) {
            compressorRatioSlider.ValueChanged -= OnCompressorSliderValueChanged;
         }
         if (compressorAttackSlider != null) {
            compressorAttackSlider.ValueChanged -= OnCompressorSliderValueChanged;
         }
         if (compressorReleaseSlider != null) {
            compressorReleaseSlider.ValueChanged -= OnCompressorSliderValueChanged;
         }
         if (compressorOutputGainSlider != null) {
            compressorOutputGainSlider.ValueChanged -= OnCompressorSliderValueChanged;
         }

         // The base unload runs last, after every handler attached by this controller has been
         // removed.
         base.ViewDidUnloadShared();
      }

#endregion

#region Callbacks

      /// <summary>
      /// Fills one compressor label with two numbers: the compressor's native value, and its
      /// normalised value times 100, truncated to an int. For example, a normalised 0.756 shows as
      /// 75%, and a native threshold of -12.34 prints as "-12.3 dB (75%)". Attack and release use
      /// four decimals plus the seconds string.
      /// </summary>
      private void BindSettingValueLabel(CompressorSetting setting) {
         var value = PlaybackManager.Instance.Compressor.GetNativeValue(setting);
         var valuePercent = (int)(PlaybackManager.Instance.Compressor.GetValue(setting) * 100.0f);
         switch (setting) {
            case CompressorSetting.Threshold:
               compressorThresholdLabel.Text = string.Format("{0}: {1:F1} dB ({2}%)", Strings.PlaybackSettingsCompressorThresholdLabel, value, valuePercent);
               break;
            case CompressorSetting.Ratio:
               compressorRatioLabel.Text = string.Format("{0}: {1:F1}:1 ({2}%)", Strings.PlaybackSettingsCompressorRatioLabel, value, valuePercent);
               break;
            case CompressorSetting.Attack:
               compressorAttackLabel.Text = string.Format("{0}: {1:F4} {2} ({3}%)", Strings.PlaybackSettingsCompressorAttackLabel, value, Strings.PlaybackSettingsCompressorSecondsValue, valuePercent);
               break;
            case CompressorSetting.Release:
               compressorReleaseLabel.Text = string.Format("{0}: {1:F4} {2} ({3}%)", Strings.PlaybackSettingsCompressorReleaseLabel, value, Strings.PlaybackSettingsCompressorSecondsValue, valuePercent);
               break;
            case CompressorSetting.OutputGain:
               compressorOutputGainLabel.Text = string.Format("{0}: {1:F1} dB ({2}%)", Strings.PlaybackSettingsCompressorOutputGainLabel, value, valuePercent);
               break;
         }
      }

      /// <summary>
      /// Resolves a preset index, where -1 or any out-of-range value means PlayerDefault. It then
      /// applies the five values to the compressor, moves the sliders and rebinds the labels. The
      /// labels read back from the compressor, so they must be bound after the ApplyValue calls.
      /// The preset fields are passed to ApplyValue on the same scale the slider handler uses.
      /// </summary>
      private void CompressorSettingsPresetChanged(int settingsPresetIndex) {
         var compressorSettings = User.AuthenticatedUser.AudioCompressorSettings;
         var settingsPreset = AudioCompressorSettings.PlayerDefault;
         if (settingsPresetIndex >= 0 && settingsPresetIndex < compressorSettings.Length) {
            settingsPreset = compressorSettings[settingsPresetIndex];
         }

         // Apply values
         PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.Threshold, settingsPreset.Threshold);
         PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.Ratio, settingsPreset.Ratio);
         PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.Attack, settingsPreset.Attack);
         PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.Release, settingsPreset.Release);
         PlaybackManager.Instance.Compressor.ApplyValue(CompressorSetting.OutputGain, settingsPreset.OutputGain);

         // Bind values
         compressorThresholdSlider.SetValue(settingsPreset.Threshold, true);
         compressorRatioSlider.SetValue(settingsPreset.Ratio, true);
         compressorAttackSlider.SetValue(settingsPreset.Attack, true);
         compressorReleaseSlider.SetValue(settingsPreset.Release, true);
         compressorOutputGainSlider.SetValue(settingsPreset.OutputGain, true);

         // Bind labels
         BindSettingValueLabel(CompressorSetting.Threshold);
         BindSettingValueLabel(CompressorSetting.Ratio);
         BindSettingValueLabel(CompressorSetting.Attack);
         BindSettingValueLabel(CompressorSetting.Release);
         BindSettingValueLabel(CompressorSetting.OutputGain);

         // Update selected preset, the player default too, as the preferences do
         Settings.AudioCompressorSettingsKey = settingsPreset.Key;
      }

      private void OnPlaybackStarted(object sender, PlaybackManager.PlaybackStateChangedEventArgs e) {
         // View updates are posted with DoOnMain, so they run on the main thread whichever thread
         // raises the event. The other event handlers below follow the same pattern.
         WelbeBex.Xplat.Async.DoOnMain(() => {
            playPauseButton.Image = pauseImage;
            playPauseButton.HighlightedImage = pauseImageHighlighted;
            playPauseOverlay.Image = pauseImageLarge;

            // Hiding the overlay takes the default animated path, a one-second fade.
            TogglePlayPauseOverlay(false);
         });
      }

      private void OnPlaybackPaused(object sender, PlaybackManager.PlaybackStateChangedEventArgs e) {
         WelbeBex.Xplat.Async.DoOnMain(() => {
            playPauseButton.Image = playImage;
            playPauseButton.HighlightedImage = playImageHighlighted;
            playPauseOverlay.Image = playImageLarge;

            // Showing the overlay is instant, with no fade.
            TogglePlayPauseOverlay(true);
         });
      }

      private void OnMediaChanged(object sender, PlaybackManager.PlaybackStateChangedEventArgs e) {
         WelbeBex.Xplat.Async.DoOnMain(() => {
            // Main
            trackTitleLabel.Text = e.Media?.Title ?? Strings.PlaybackMediaUnknownTitle;
            // Artist and album start hidden. Only a song reveals the artist, with an
            // unknown-artist fallback, and the album only when it is non-null.
            trackArtistLabel.IsHidden = true;
            trackAlbumLabel.IsHidden = true;
            if (e.Media is ISong song) {
               trackArtistLabel.Text = song.Artist ?? Strings.PlaybackMediaUnknownArtist;
               trackArtistLabel.IsHidden = false;

               if (song.Album != null) {
                  trackAlbumLabel.Text = song.Album;
                  trackAlbumLabel.IsHidden = false;
               }
            }
            TrackTitleAlbumViewsBound();

            // Info
            var playlistMediaCount = PlaybackManager.Instance.PlaybackItemCount;
            var playlistMediaIndex = PlaybackManager.Instance.PlaybackItemIndex + 1;
            if (e.Media == null || playlistMediaCount == 0 || playlistMediaIndex == 0) {
               trackCountLabel.Text = "";
            } else if (e.Media != null) {
               // Adverts and jukebox requests show their own text instead of a position count.
               if (e.Media.IsAdvertisement) {
                  trackCountLabel.Text = Strings.PlaybackTrackAdvertisement;
               } else if (e.ViaJukeboxRequest) {
                  trackCountLabel.Text = Strings.PlaybackTrackJukeboxRequest;
               } else {
                  trackCountLabel.Text = string.Format(Strings.PlaybackTrackCount, playlistMediaIndex, playlistMediaCount);
               }
            }

            // Favourite button
            var inFavouritesPlaylist = FavouritesPlaylist.Instance.ContainsItem(e.Media);
            // The favourite icon is blue when the media is already in the favourites playlist and
            // light grey otherwise.
            favouriteButton.Image = Image.FromBundle("playback_favourite").TintedImage(inFavouritesPlaylist ? BrandColour.Blue : BrandColour.LightGrey);

            // Artwork
            BindSeekSlider();
            BindArtwork(e.Media);
         });
      }

      /// <summary>
      /// With no current playlist, this tries to start the first playlist, but only if it has
      /// items, then flashes the overlay for one second. If that fails, an alert is shown. With a
      /// current playlist, it toggles playback and shows the overlay, and schedules a fade only if
      /// playback is now running. When pausing, the overlay stays visible.
      /// </summary>
      private void OnPlayPauseButtonActioned(object sender, EventArgs e) {
         if (PlaybackManager.Instance.CurrentPlaylist == null) {
            // Attempt to play the first playlist on the user account
            var playlistToPlay = false;
            var firstPlaylist = PlaylistManager.Instance.AllPlaylists.FirstOrDefault();
            if (firstPlaylist != null) {
               var firstPlaylistItems = firstPlaylist.Items;
               if (firstPlaylistItems.Count > 0) {
                  // Builds a now-playing playlist from the first playlist's name and items, using
                  // the saved repeat setting.
                  PlaybackManager.Instance.PlayPlaylist(
                     new NowPlayingPlaylist(firstPlaylist.Name, firstPlaylistItems, Settings.RepeatEnabled, true, true),
                     null);

                  TogglePlayPauseOverlay(true);
                  DoAfter(1.0, () => TogglePlayPauseOverlay(false));

                  playlistToPlay = true;
               }
            }

            if (!playlistToPlay) {
               new Alert {
                  Title = Strings.PlaybackNoMediaAlertTitle,
                  Message = Strings.PlaybackNoMediaAlertMessage,
                  PrimaryButton = Strings.OKButtonLabel,
               }.Open(this);
            }
         } else {
            PlaybackManager.Instance.TogglePlayPause();
            TogglePlayPauseOverlay(true);
            if (PlaybackManager.Instance.IsPlaying) {
               // If play has begun, animate the play/pause overlay
               DoAfter(1, () => TogglePlayPauseOverlay(false));
            }
         }
      }

      private void OnPreviousButtonActioned(object sender, EventArgs e) {
         // Previous and next are ignored while an advertisement plays. Otherwise, the overlay is
         // hidden immediately without a fade.
         if (!PlaybackManager.Instance.IsPlayingAdvertisement) {
            PlaybackManager.Instance.Previous();
            TogglePlayPauseOverlay(false, false);
         }
      }

      private void OnNextButtonActioned(object sender, EventArgs e) {
         if (!PlaybackManager.Instance.IsPlayingAdvertisement) {
            PlaybackManager.Instance.Next();
            TogglePlayPauseOverlay(false, false);
         }
      }

      private void OnSeekSliderValueChanged(object sender, SliderValueChangedEventArgs e) {
         // Only user drags trigger a seek, so the slider updates made in OnPlaybackPositionChanged
         // do not feed back into playback.
         if (e.IsFromUserInteraction) {
            PlaybackManager.Instance.Seek(e.Value);
         }
      }

      private void OnRepeatButtonActioned(object sender, EventArgs e) {
         // If the temporary repeat mode is on, the first press clears it and forces the saved
         // setting off. Only later presses toggle the saved setting. The icon always follows
         // Settings.RepeatEnabled afterwards.
         if (PlaybackManager.Instance.IsTemporaryRepeatModeActive) {
            PlaybackManager.Instance.IsTemporaryRepeatModeActive = false;
            Settings.RepeatEnabled = false;
         } else {
            Settings.RepeatEnabled = !Settings.RepeatEnabled;
         }
         repeatButton.Image = Settings.RepeatEnabled
            ? repeatImageHighlighted
            : repeatImage;
      }

      private void OnShuffleButtonActioned(object sender, EventArgs e) {
         // Follows the same rule as repeat. The first press clears the temporary shuffle mode and
         // forces the saved setting off; later presses toggle it.
         if (PlaybackManager.Instance.IsTemporaryShuffleModeActive) {
            PlaybackManager.Instance.IsTemporaryShuffleModeActive = false;
            Settings.ShuffleEnabled = false;
         } else {
            Settings.ShuffleEnabled = !Settings.ShuffleEnabled;
         }
         shuffleButton.Image = Settings.ShuffleEnabled
            ? shuffleImageHighlighted
            : shuffleImage;
      }

      private void OnFavouriteButtonActioned(object sender, EventArgs e) {
         // Acts only when the current media is a song.
         if (PlaybackManager.Instance.CurrentMedia is ISong song) {
            var favouritesPlaylist = FavouritesPlaylist.Instance;
            // Membership is captured before the add or remove, so the icon below flips relative to
            // it. A song that was a favourite goes grey, and one that was not turns blue.
            var isInFavourites = favouritesPlaylist.ContainsItem(song);
            if (!favouritesPlaylist.ContainsItem(song)) {
               favouritesPlaylist.AddItems(new IAudioMedia[] { song });
               new Alert {
                  Title = Strings.PlaybackFavouriteAddedAlertTitle,
                  Message = Strings.PlaybackFavouriteAddedAlertMessage,
                  PrimaryButton = Strings.OKButtonLabel,
               }.Open(this);
            } else {
               favouritesPlaylist.RemoveItems(new IAudioMedia[] { song });
               new Alert {
                  Title = Strings.PlaybackFavouriteRemovedAlertTitle,
                  Message = Strings.PlaybackFavouriteRemovedAlertMessage,
                  PrimaryButton = Strings.OKButtonLabel,
               }.Open(this);
            }
            favouriteButton.Image = Image.FromBundle("playback_favourite").TintedImage(isInFavourites ? BrandColour.LightGrey : BrandColour.Blue);
         }
      }

      private void OnSkipButtonActioned(object sender, EventArgs e) {
         // The song is captured before Next(), so the removal from the current playlist and the
         // moves between the skipped and favourites playlists target the skipped song, not the
         // newly current media.
         if (PlaybackManager.Instance.CurrentMedia is ISong song) {
            var songArray = new IAudioMedia[] { song };
            PlaybackManager.Instance.Next();
            PlaybackManager.Instance.CurrentPlaylist.Items.Remove(song);
            SkippedPlaylist.Instance.AddItems(songArray);
            FavouritesPlaylist.Instance.RemoveItems(songArray);
            new Alert {
               Title = Strings.PlaybackSkipAddedAlertTitle,
               Message = Strings.PlaybackSkipAddedAlertMessage,
               PrimaryButton = Strings.OKButtonLabel,
            }.Open(this);
         }
      }

      private void OnPlaybackPositionChanged(object sender, PlaybackManager.PositionChangedEventArgs e) {
         WelbeBex.Xplat.Async.DoOnMain(() => {
            var duration = e.Media.Duration;
            var elapsedTime = e.Position;
            // The duration is rounded up to whole seconds before subtracting. For example, a
            // duration of 200.4 s with 63.2 s elapsed gives 201 - 63.2 = 137.8 s, shown as
            // "-2:17", while the elapsed time shows "1:03".
            var remainingTime = TimeSpan.FromSeconds(Math.Ceiling(duration.TotalSeconds) - elapsedTime.TotalSeconds);
            // The m format prints only the minutes component (0–59), so hours are not displayed.
            elapsedTimeLabel.Text = elapsedTime.ToString("m':'ss");
            remainingTimeLabel.Text = "-" + remainingTime.ToString("m':'ss");

            // For example, 63.2 / 200.4 gives about 0.315, which is the slider fraction that Seek
            // accepts back.
            seekSlider.Value = (float)(elapsedTime.TotalSeconds / duration.TotalSeconds);
         });
      }

      private void OnVolumeSliderValueChanged(object sender, SliderValueChangedEventArgs e) {
         // Writes only when the value differs, so a change that OnSystemVolumeChanged pushed into
         // the slider is not written straight back to the host.
         if (e.Value != Host.SystemVolume) {
            Host.SystemVolume = e.Value;
         }
      }

      private void OnSystemVolumeChanged(object sender, EventArgs e) {
         WelbeBex.Xplat.Async.DoOnMain(() => {
            // The reverse direction updates the slider only when the host volume differs from it.
            if (Host.SystemVolume != volumeSlider.Value) {
               volumeSlider.Value = Host.SystemVolume;
            }
         });
      }

      private void OnDebugModeChanged(object sender, EventArgs e) {
         // Debug mode controls both the settings button's visibility and whether seeking is
         // enabled.
         settingsButton.IsHidden = !App.Instance.DebugModeEnabled;
         BindSeekSlider();
      }

      private void OnSettingsButtonActioned(object sender, EventArgs e) {
         // On the first press, this creates the compressor labels and sliders and attaches their
         // handlers. CreateSettingsView, which needs those fields, must come after them.
         if (!settingsViewCreated) {
            compressorOnOffLabel = this.CreateView<tordaVel.UI.Views.Label>(view => {
               view.Font = BrandFont.ProximaNovaBold(18);
               view.Text = Strings.PlaybackSettingsCompressorOnOffLabel;
            });
            compressorOnOffSwitch = this.CreateView<tordaVel.UI.Views.ToggleSwitch>(view => {
               view.ValueChanged += OnCompressorOnOffSwitchValueChanged;
            });
            compressorThresholdLabel = this.CreateView<tordaVel.UI.Views.Label>();
            compressorThresholdSlider = this.CreateView<ISlider>(view => {
               view.ValueChanged += OnCompressorSliderValueChanged;
            });
            compressorRatioLabel = this.CreateView<tordaVel.UI.Views.Label>();
            compressorRatioSlider = this.CreateView<ISlider>(view => {
               view.ValueChanged += OnCompressorSliderValueChanged;
            });
            compressorAttackLabel = this.CreateView<tordaVel.UI.Views.Label>();
            compressorAttackSlider = this.CreateView<ISlider>(view => {
               view.ValueChanged += OnCompressorSliderValueChanged;
            });
            compressorReleaseLabel = this.CreateView<tordaVel.UI.Views.Label>();
            compressorReleaseSlider = this.CreateView<ISlider>(view => {
               view.ValueChanged += OnCompressorSliderValueChanged;
            });
            compressorOutputGainLabel = this.CreateView<tordaVel.UI.Views.Label>();
            compressorOutputGainSlider = this.CreateView<ISlider>(view => {
               view.ValueChanged += OnCompressorSliderValueChanged;
            });

            CreateSettingsView();
         }

         // Bind compressor settings
         compressorOnOffSwitch.On = PlaybackManager.Instance.Compressor.Active;
         compressorThresholdSlider.Value = PlaybackManager.Instance.Compressor.GetValue(CompressorSetting.Threshold);
         compressorRatioSlider.Value = PlaybackManager.Instance.Compressor.GetValue(CompressorSetting.Ratio);
         compressorAttackSlider.Value = PlaybackManager.Instance.Compressor.GetValue(CompressorSetting.Attack);
         compressorReleaseSlider.Value = PlaybackManager.Instance.Compressor.GetValue(CompressorSetting.Release);
         compressorOutputGainSlider.Value = PlaybackManager.Instance.Compressor.GetValue(CompressorSetting.OutputGain);
         BindSettingValueLabel(CompressorSetting.Threshold);
         BindSettingValueLabel(CompressorSetting.Ratio);
         BindSettingValueLabel(CompressorSetting.Attack);
         BindSettingValueLabel(CompressorSetting.Release);
         BindSettingValueLabel(CompressorSetting.OutputGain);

         // Requires CreateSettingsView to have run, which the block above guarantees on the first
         // press.
         PresentSettings();
      }

      private void OnCompressorOnOffSwitchValueChanged(object sender, ToggleSwitchValueChangedEventArgs e) {
         if (e.IsFromUserInteraction) {
            // User toggles both change the live compressor and persist the choice as the
            // volume-levelling setting.
            PlaybackManager.Instance.Compressor.Active = e.On;
            Settings.VolumeLevellingEnabled = e.On;
         }
      }

      private void OnCompressorSliderValueChanged(object sender, SliderValueChangedEventArgs e) {
         if (e.IsFromUserInteraction) {
            // Try to determine slider being changed
            var setting = CompressorSetting.Threshold;
            // The sender is identified by reference against the five compressor sliders. An
            // unmatched sender keeps the default of Threshold.
            if (sender == compressorThresholdSlider) {
               setting = CompressorSetting.Threshold;
            }
            if (sender == compressorRatioSlider) {
               setting = CompressorSetting.Ratio;
            }
            if (sender == compressorAttackSlider) {
               setting = CompressorSetting.Attack;
            }
            if (sender == compressorReleaseSlider) {
               setting = CompressorSetting.Release;
            }
            if (sender == compressorOutputGainSlider) {
               setting = CompressorSetting.OutputGain;
            }

            // Update value
            PlaybackManager.Instance.Compressor.ApplyValue(setting, e.Value);
            // Rebinds only the label of the setting that changed, reading back the value just
            // applied.
            BindSettingValueLabel(setting);
         }
      }

#endregion

#region Images

      /// <summary>
      /// These static images are shared by every instance. Each highlighted variant is a tinted
      /// copy of its base image, and the 150-size play and pause images are used only for the
      /// overlay.
      /// </summary>
      private static readonly Image playImage = Icon.Image("play", 40, BrandColour.DarkGrey);
      private static readonly Image playImageHighlighted = playImage.TintedImage(BrandColour.Pink);

      private static readonly Image pauseImage = Icon.Image("pause", 40, BrandColour.DarkGrey);
      private static readonly Image pauseImageHighlighted = pauseImage.TintedImage(BrandColour.Pink);

      private static readonly Image playImageLarge = Icon.Image("play", 150, BrandColour.Blue.WithAlpha(0.95));
      private static readonly Image pauseImageLarge = Icon.Image("pause", 150, BrandColour.Blue.WithAlpha(0.95));

      private static readonly Image repeatImage = Icon.Image("repeat-alt", 20, BrandColour.LightGrey);
      private static readonly Image repeatImageHighlighted = repeatImage.TintedImage(BrandColour.Blue);

      private static readonly Image shuffleImage = Icon.Image("random", 20, BrandColour.LightGrey);
      private static readonly Image shuffleImageHighlighted = shuffleImage.TintedImage(BrandColour.Blue);

#endregion

   }

}
