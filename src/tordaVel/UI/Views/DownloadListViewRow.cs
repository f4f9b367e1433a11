/*
 * Shows one playlist's download as a list row. The constructor moves the title and detail labels
 * with render offsets and adds a progress bar and a right-aligned percentage label to the row's
 * custom content view. BindProgress writes a progress event into the labels and the bar, and
 * setting Playlist rebinds the row with a new event built from that playlist. ConfigureDefaults
 * turns off the highlight colour change and removes the disclosure accessory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using tordaVel.Models;
using WelbeBex.Icons;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views {
    public class DownloadListViewRow : ListViewRow {
        ILabel progressLabel;
        IProgressBar progressBar;
        SubscriptionPlaylist playlist;

        public DownloadListViewRow () : base()
        {
            {
                // Shared by the title's right margin and the progress label's width, so the title
                // stops 10 units short of the percentage.
                var progressLabelWidth = 50;

                TextLabel.AsNative<XLabel> (view => {
                    // Top-aligns the title's parent container and then draws the text 10 units
                    // lower, without moving its layout slot.
                    view.GetParent ().VerticalAlignment = VerticalAlignment.Top;
                    view.RenderTransform = new TranslateTransform (0, 10);
                    view.Margin = new Thickness (0, 0, progressLabelWidth + 10, 0);
                });

                DetailTextLabel.AsNative (view => {
                    view.RenderTransform = new TranslateTransform (0, 12);
                });

                var customContentView = CustomContentView.AsNative<XContainerView> ();

                // The bar sits 40 units below the top with 15-unit side insets, in the same grid
                // cell as the content view's other children.
                this.ProgressBar.AsNative(view => {
                    view.Margin = new Thickness (15, 40, 15, 0);
                    Grid.SetRow (view, 0);
                    Grid.SetColumn (view, 0);
                    customContentView.Children.Add (view);
                });

                // The label is 50 units wide and right-aligned, and its 15-unit right margin
                // matches the bar's right inset.
                ProgressLabel.AsNative<XLabel> (view => {
                    view.Width = progressLabelWidth;
                    view.HorizontalAlignment = HorizontalAlignment.Right;
                    view.VerticalAlignment = VerticalAlignment.Top;
                    view.HorizontalContentAlignment = HorizontalAlignment.Right;
                    view.Margin = new Thickness (0, 13, 15, 0);
                    Grid.SetRow (view, 0);
                    Grid.SetColumn (view, 0);
                    customContentView.Children.Add (view);

                });
            }
        }

        /// <summary>
        /// Created once and cached. The initializer takes the font from the detail label but the
        /// colour from the title label, and ConfigureDefaults sets both again from the detail
        /// label.
        /// </summary>
        ILabel ProgressLabel => progressLabel ?? (progressLabel = this.CreateView<Label> (view => {
            view.Font = DetailTextLabel.Font;
            view.TextColour = TextLabel.TextColour;
            view.HorizontalGravity = HorizontalGravity.Right;
        }));

        IProgressBar ProgressBar => progressBar ?? (progressBar = this.CreateView<ProgressBar> ());

        public void BindProgress(DownloadManager.DownloadProgressEventArgs progress)
        {
            TextLabel.Text = progress.Playlist.Name;
            if (progress.Media != null) {
                // Rounds to a whole percent for the detail text, so 42.6 becomes 43. Math.Round on
                // a double rounds halves to even, so 42.5 becomes 42.
                var roundedPercent = (int)Math.Round ((double)progress.MediaPercentCompleted);
                DetailTextLabel.Text = string.Format (Strings.DownloadItemProgressLabel, roundedPercent, progress.Media.Title);
            } else {
                DetailTextLabel.Text = "";
            }

            // The bar takes a 0–1 fraction, so a percentage of 75 is passed as 0.75.
            ProgressBar.SetProgress (progress.PlaylistPercentCompleted / 100.0f, true);
            // The format "0.#" keeps at most one decimal and drops a trailing zero: 37.0 shows as
            // "37%" and 12.34 shows as "12.3%".
            ProgressLabel.Text = progress.PlaylistPercentCompleted.ToString ("0.#") + "%";
        }

        public SubscriptionPlaylist Playlist {
            get { return playlist; }
            set {
                playlist = value;
                BindProgress (new DownloadManager.DownloadProgressEventArgs(playlist, 0, null, 0));
            }
        }

        public override void ConfigureDefaults()
        {
            base.ConfigureDefaults ();

            // Setting the highlight to the normal background means a selected row shows no colour
            // change.
            HighlightedBackgroundColour = BackgroundColour;

            ProgressLabel.Font = DetailTextLabel.Font;
            ProgressLabel.TextColour = DetailTextLabel.TextColour;

            // Removes the chevron accessory that the base row sets.
            AccessoryView = null;
        }
    }
}
