/*
 * A WPF Grid used as the cross-platform container view, exposing visibility, integer and float
 * sizes and a background colour through the shared view interface.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    public class XContainerView: Grid, IContainerView {
        public XContainerView() {
            SnapsToDevicePixels = true;
        }
        public bool IsHidden {
            get {
                // A Hidden view still keeps its layout space; a Collapsed view also reads as not
                // hidden.
                return Visibility == Visibility.Hidden;
            }
            set {
                Visibility = value ? Visibility.Hidden : Visibility.Visible;
            }
        }
        public int Width {
            get {
                // Hides FrameworkElement's double Width; the getter truncates the measured size,
                // so 99.7 gives 99.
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
                var backgroundColor = Background as SolidColorBrush;
                // Only a solid brush maps back to a colour; no brush, or any other kind of brush,
                // reads as Transparent.
                return backgroundColor == null ? Colour.Transparent : backgroundColor.Color;
            }
            set {
                Background = value;
            }
        }
        /// <summary>
        /// The view factory calls this before the caller's configuration; it is empty here so
        /// subclasses can add their own defaults.
        /// </summary>
        public virtual void ConfigureDefaults() {
        }
    }
}
