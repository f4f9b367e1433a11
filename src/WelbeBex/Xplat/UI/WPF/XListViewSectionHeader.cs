/*
 * Section header for the WPF list: a white grid holding one label. TextLabel lets callers set its
 * text and styling, and the shared IView members map hiding, size and background onto the WPF
 * element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// Grid with one label inset 15 from either side.
    /// </summary>
    public class XListViewSectionHeader : Grid, IListViewSectionHeader {
        readonly XLabel textLabel = new XLabel { Margin = new Thickness(15, 0, 15, 0) };

        public XListViewSectionHeader() {
            SnapsToDevicePixels = true;
            Children.Add(textLabel);
            BackgroundColour = Colour.White;
        }

        #region IView
        /// <summary>
        /// Hidden keeps the header's layout space; a header made Collapsed elsewhere reads back as
        /// not hidden.
        /// </summary>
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
                // The cast truncates, so a width of 29.7 reads back as 29.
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
                // This is read back from the brush, so a gradient or other non-solid brush reads
                // as Transparent rather than the colour last set.
                var backgroundColor = Background as SolidColorBrush;
                return backgroundColor == null ? Colour.Transparent : backgroundColor.Color;
            }
            set {
                Background = value;
            }
        }
        public virtual void ConfigureDefaults() {
        }
        #endregion

        public ILabel TextLabel {
            get {
                return textLabel;
            }
        }
    }
}
