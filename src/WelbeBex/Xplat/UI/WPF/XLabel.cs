/*
 * A WPF Label whose content is a single TextBlock that renders the text. Font, text and truncation
 * are written to that TextBlock, while colours and alignment are set on the Label itself. The
 * constructor sets the defaults: transparent background, black Arial text at size 14, zero
 * padding, word-boundary ellipsis, vertical centring and MaximumLines of 1. Gravity and truncation
 * values map to the nearest WPF alignment or trimming setting, and WPF values with no equivalent
 * read back as a default.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    public class XLabel: Label, ILabel {
        TextBlock textBlock;

        public XLabel():base() {
            textBlock = new TextBlock();
            // Text and the font properties act on this TextBlock, so it must remain the Content
            // for their effects to show.
            base.Content = textBlock;
            // Removes the Label's default padding so the text starts at the edge of the view.
            Padding = new Thickness(0);

            BackgroundColour = Colour.Transparent;
            TextColour = Colour.Black;
            Font = new Font(new Typeface("Arial"), 14);

            LineTruncationMode = LineTruncation.Ellipsis;
            VerticalGravity = VerticalGravity.Middle;

            MaximumLines = 1;
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeBounds) {
            return base.ArrangeOverride(arrangeBounds);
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
                var backgroundColor = Background as SolidColorBrush;
                return backgroundColor == null ? Colour.Transparent : backgroundColor.Color;
            }
            set {
                Background = value;
            }
        }
        public virtual void ConfigureDefaults() {}

        #endregion

        Font font;
        public Font Font {
            get {
                return font;
            }
            set {
                // Null is rejected, so Font never returns null once the constructor has set it.
                if(value == null) {
                    throw new ArgumentNullException("value");
                }
                font = value;
                // The four values are copied onto the TextBlock when Font is assigned.
                textBlock.FontFamily = font.Typeface.FontFamily;
                textBlock.FontSize = font.Size;
                textBlock.FontStyle = font.Typeface.Style;
                textBlock.FontWeight = font.Typeface.Weight;
            }
        }

        public Colour TextColour {
            get {
                // The colour is set as the Label's Foreground, which the TextBlock inherits; a
                // non-solid brush reads back as Transparent.
                var foreColor = Foreground as SolidColorBrush;
                return foreColor == null ? Colour.Transparent : foreColor.Color;
            }
            set {
                Foreground = value;
            }
        }

        public string Text {
            get {
                return textBlock.Text;
            }
            set {
                textBlock.Text = value;
            }
        }
        public int MaximumLines { get; set; }
        
        public LineTruncation LineTruncationMode {
            get {
                var trimming = textBlock.TextTrimming;
                // Both WPF ellipsis modes read as Ellipsis; anything else, including None, reads
                // as Clip.
                if(trimming == TextTrimming.CharacterEllipsis || trimming == TextTrimming.WordEllipsis) {
                    return LineTruncation.Ellipsis;
                }
                return LineTruncation.Clip;
            }
            set {
                if(value == LineTruncation.Ellipsis) {
                    // Ellipsis is applied at word boundaries; any other mode, such as Clip, turns
                    // trimming off.
                    textBlock.TextTrimming = TextTrimming.WordEllipsis;
                }
                else {
                    textBlock.TextTrimming = TextTrimming.None;
                }
            }
        }

        public HorizontalGravity HorizontalGravity {
            get {
                // Center and Right map directly; Left and Stretch both read as Left.
                switch (HorizontalContentAlignment) {
                    case HorizontalAlignment.Center:
                        return HorizontalGravity.Centre;
                    case HorizontalAlignment.Right:
                        return HorizontalGravity.Right;
                    default:
                        return HorizontalGravity.Left;
                }
            }
            set {
                switch(value) {
                    case HorizontalGravity.Centre:
                        HorizontalContentAlignment = HorizontalAlignment.Center;
                        break;
                    case HorizontalGravity.Right:
                        HorizontalContentAlignment = HorizontalAlignment.Right;
                        break;
                    // Left, and any other value, aligns the content to the left.
                    default:
                        HorizontalContentAlignment = HorizontalAlignment.Left;
                        break;
                }
            }
        }
        public VerticalGravity VerticalGravity {
            get {
                // Top and Bottom map directly; Center and Stretch both read as Middle.
                switch (VerticalContentAlignment) {
                    case VerticalAlignment.Top:
                        return VerticalGravity.Top;
                    case VerticalAlignment.Bottom:
                        return VerticalGravity.Bottom;
                    default:
                        return VerticalGravity.Middle;
                }
            }
            set {
                switch (value) {
                    case VerticalGravity.Top:
                        VerticalContentAlignment = VerticalAlignment.Top;
                        break;
                    case VerticalGravity.Bottom:
                        VerticalContentAlignment = VerticalAlignment.Bottom;
                        break;
                    // Middle, and any other value, centres the content vertically.
                    default:
                        VerticalContentAlignment = VerticalAlignment.Center;
                        break;
                }
            }
        }
    }
}
