using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// Row of a list. Its first child is the content grid: the image, then the title with the
    /// detail text below it, then the accessory. Over that lies CustomContentView, a grid a
    /// subclass may fill, and along the bottom the separator the list view sets. The row takes
    /// HighlightedBackgroundColour while the left button is held down on it.
    /// </summary>
    public class XListViewRow : Grid, IListViewRow {
        /// <summary>
        /// Collapses the detail label while its text is empty, so a title on its own sits in the
        /// middle of the row.
        /// </summary>
        static readonly Style collapsedWhenEmpty = CreateCollapsedWhenEmptyStyle();

        readonly XImageView imageView = new XImageView();
        readonly XLabel textLabel = new XLabel();
        readonly XLabel detailTextLabel = new XLabel { Style = collapsedWhenEmpty };
        readonly Border accessoryHolder = new Border { Margin = new Thickness(0, 0, 15, 0) };
        readonly Border separator = new Border { Height = 1, VerticalAlignment = VerticalAlignment.Bottom };
        readonly XContainerView customContentView = new XContainerView();
        Colour backgroundColour;
        Colour? highlightedBackgroundColour;
        IView accessoryView;

        public XListViewRow() {
            SnapsToDevicePixels = true;

            var contentLayout = new Grid();
            contentLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            contentLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            contentLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Grid.SetColumn(imageView, 0);
            contentLayout.Children.Add(imageView);

            var textLayout = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(15, 0, 15, 0) };
            textLayout.Children.Add(textLabel);
            textLayout.Children.Add(detailTextLabel);
            Grid.SetColumn(textLayout, 1);
            contentLayout.Children.Add(textLayout);

            Grid.SetColumn(accessoryHolder, 2);
            contentLayout.Children.Add(accessoryHolder);

            Children.Add(contentLayout);
            Children.Add(customContentView);
            Children.Add(separator);

            BackgroundColour = Colour.White;
        }

        static Style CreateCollapsedWhenEmptyStyle() {
            var style = new Style(typeof(XLabel));
            foreach (var emptyText in new object[] { null, "" }) {
                var trigger = new DataTrigger {
                    Binding = new Binding("Content.Text") { RelativeSource = RelativeSource.Self },
                    Value = emptyText
                };
                trigger.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
                style.Triggers.Add(trigger);
            }
            return style;
        }

        #region IView
        public bool IsHidden {
            get {
                return Visibility == Visibility.Hidden;
            }
            set {
                Visibility = value ? Visibility.Hidden : Visibility.Visible;
            }
        }
        public int Width {
            get {
                return (int)this.GetWidth();
            }
            set {
                base.Width = value;
            }
        }
        public int Height {
            get {
                return (int)this.GetHeight();
            }
            set {
                base.Height = value;
            }
        }
        public float WidthFloat {
            get {
                return this.GetWidth();
            }
        }
        public float HeightFloat {
            get {
                return this.GetHeight();
            }
        }
        public Colour BackgroundColour {
            get {
                return backgroundColour;
            }
            set {
                backgroundColour = value;
                Background = value;
            }
        }
        public virtual void ConfigureDefaults() {
        }
        #endregion

        /// <summary>
        /// Until set, this is the normal background colour.
        /// </summary>
        public Colour HighlightedBackgroundColour {
            get {
                return highlightedBackgroundColour ?? backgroundColour;
            }
            set {
                highlightedBackgroundColour = value;
            }
        }

        public IImageView ImageView {
            get {
                return imageView;
            }
        }
        public ILabel TextLabel {
            get {
                return textLabel;
            }
        }
        public ILabel DetailTextLabel {
            get {
                return detailTextLabel;
            }
        }
        /// <summary>
        /// Placed at the right of the row; null leaves the place empty.
        /// </summary>
        public IView AccessoryView {
            get {
                return accessoryView;
            }
            set {
                accessoryView = value;
                accessoryHolder.Child = value?.AsNative();
            }
        }
        /// <summary>
        /// Covers the whole row above the content.
        /// </summary>
        public IContainerView CustomContentView {
            get {
                return customContentView;
            }
        }

        /// <summary>
        /// Null hides the separator.
        /// </summary>
        internal void SetSeparatorColour(Colour? colour) {
            separator.Visibility = colour == null ? Visibility.Collapsed : Visibility.Visible;
            separator.Background = colour ?? Colour.Transparent;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            Background = HighlightedBackgroundColour;
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            Background = backgroundColour;
        }
        protected override void OnMouseLeave(MouseEventArgs e) {
            base.OnMouseLeave(e);
            Background = backgroundColour;
        }
    }
}
