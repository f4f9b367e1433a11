/*
 * Adapts the shared blue list row for album tracks. The constructor sets the row's built-in image
 * to a left-pointing chevron, removes that image from the row's first grid and puts a track-count
 * label at the front of that grid in column 0. After each arrange, the count label takes the title
 * label's margin. ConfigureDefaults styles the count and duration labels from the base row's
 * labels and makes the duration label the accessory.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelbeBex.Icons;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;
using Size = System.Windows.Size;

namespace tordaVel.UI.Views {
    public class AlbumDetailListViewRow : ListViewRow {
        Label trackCountLabel;
        Label durationLabel;

        public AlbumDetailListViewRow () {
            // A fixed 50-unit width with a 10-unit right margin gives durations a column of equal
            // width in every row.
            DurationLabel.Width = 50;
            DurationLabel.Margin = new Thickness (0, 0, 10, 0);

            ImageView.Image = (WelbeBex.Xplat.UI.Image)Icon.Image ("chevron-left", 20, (Color)Colour.Transparent);
            (Children [0] as Grid)?.Children.Remove (ImageView.AsNative ());

            // Shifts the count 8 units to the right when drawn, without changing its layout slot.
            TrackCountLabel.RenderTransform = new TranslateTransform (8, 0);

            Grid.SetColumn (TrackCountLabel, 0);
            (Children [0] as Grid)?.Children.Insert (0, TrackCountLabel);
        }

        protected override Size ArrangeOverride (Size arrangeBounds)
        {
            var size = base.ArrangeOverride (arrangeBounds);

            // Copied on every arrange, so the count keeps following the title label's margin if
            // that margin changes.
            TrackCountLabel.Margin = TextLabel.AsNative ().Margin;

            return size;
        }

        /// <summary>
        /// Created on first read and then cached; the constructor's first read is what creates it.
        /// </summary>
        public Label TrackCountLabel => trackCountLabel = trackCountLabel ?? this.CreateView<Label> ();

        public Label DurationLabel => durationLabel = durationLabel ?? this.CreateView<Label> ();

        public override void ConfigureDefaults ()
        {
            base.ConfigureDefaults ();

            TrackCountLabel.Font = TextLabel.Font;
            TrackCountLabel.TextColour = TextLabel.TextColour;
            TrackCountLabel.HorizontalGravity = HorizontalGravity.Left;

            DurationLabel.Font = DetailTextLabel.Font;
            DurationLabel.TextColour = DetailTextLabel.TextColour;
            DurationLabel.HorizontalGravity = HorizontalGravity.Right;

            AccessoryView = DurationLabel;
        }
    }
}
