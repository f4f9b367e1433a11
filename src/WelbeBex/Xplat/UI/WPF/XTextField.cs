/*
 * Text input for the shared UI layer that overlays a TextBox, a PasswordBox and a placeholder
 * TextBlock in one grid cell inside a padded border. IsMasked decides which box is visible. Text
 * goes only to the visible box, while the font, colour and gravity setters reach both boxes, so
 * switching keeps the look the same. Edits in either box run OnTextChanged, which toggles the
 * placeholder and raises TextChanged with the current Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// Border holding a TextBox, a PasswordBox shown in its place while IsMasked, and the
    /// placeholder shown while the field is empty. The inner boxes' focus events bubble up to the
    /// border.
    /// </summary>
    public class XTextField : Border, ITextField {
        /// <summary>
        /// It is transparent and borderless so the outer border supplies the look; the password box
        /// below is styled the same.
        /// </summary>
        readonly TextBox textBox = new TextBox { Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
        readonly PasswordBox passwordBox = new PasswordBox { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed };
        /// <summary>
        /// It ignores hit testing, so a click on the placeholder reaches the box under it.
        /// </summary>
        readonly TextBlock placeholder = new TextBlock { IsHitTestVisible = false, Margin = new Thickness(2, 0, 2, 0) };
        Font font;
        Colour textColour;
        HorizontalGravity horizontalGravity;
        VerticalGravity verticalGravity;

        public XTextField() {
            SnapsToDevicePixels = true;
            Padding = new Thickness(5, 0, 5, 0);
            var layout = new Grid();
            layout.Children.Add(textBox);
            layout.Children.Add(passwordBox);
            // Added last so it draws above both boxes.
            layout.Children.Add(placeholder);
            Child = layout;

            // Both boxes feed the same handler, so TextChanged fires for masked and plain text
            // alike.
            textBox.TextChanged += (sender, e) => OnTextChanged();
            passwordBox.PasswordChanged += (sender, e) => OnTextChanged();

            // These go through the property setters, so the fields and the inner elements start in
            // step.
            Font = new Font(new Typeface("Arial"), 14);
            TextColour = Colour.Black;
            PlaceholderTextColour = Colour.FromRGB(160, 160, 160);
            HorizontalGravity = HorizontalGravity.Left;
            VerticalGravity = VerticalGravity.Middle;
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
        public virtual void ConfigureDefaults() {
        }
        #endregion

        public float BorderWidth {
            get {
                return (float)BorderThickness.Left;
            }
            set {
                BorderThickness = new Thickness(value);
            }
        }
        public Colour BorderColour {
            get {
                var borderColor = BorderBrush as SolidColorBrush;
                return borderColor == null ? Colour.Transparent : borderColor.Color;
            }
            set {
                BorderBrush = value;
            }
        }
        new public float CornerRadius {
            get {
                return (float)base.CornerRadius.TopLeft;
            }
            set {
                base.CornerRadius = new CornerRadius(value);
            }
        }
        /// <summary>
        /// Applied to the text, the masked text and the placeholder alike.
        /// </summary>
        public Font Font {
            get {
                return font;
            }
            set {
                font = value;
                // These TextElement properties are the same ones each of these controls uses as
                // its font, so setting them directly works. The font must not be null, because its
                // Typeface is read at once.
                foreach (var element in new FrameworkElement[] { textBox, passwordBox, placeholder }) {
                    element.SetValue(TextElement.FontFamilyProperty, font.Typeface.FontFamily);
                    // Size is widened to the double the font size property takes.
                    element.SetValue(TextElement.FontSizeProperty, (double)font.Size);
                    element.SetValue(TextElement.FontStyleProperty, font.Typeface.Style);
                    element.SetValue(TextElement.FontWeightProperty, font.Typeface.Weight);
                }
            }
        }
        public Colour TextColour {
            get {
                return textColour;
            }
            set {
                textColour = value;
                textBox.Foreground = value;
                // The placeholder keeps its own colour, PlaceholderTextColour.
                passwordBox.Foreground = value;
            }
        }
        /// <summary>
        /// While IsMasked this is the password.
        /// </summary>
        public string Text {
            get {
                // IsMasked, and so which box holds the text, follows the password box's
                // visibility.
                return IsMasked ? passwordBox.Password : textBox.Text;
            }
            set {
                if (IsMasked) {
                    passwordBox.Password = value;
                }
                else {
                    textBox.Text = value;
                }
            }
        }
        public Colour PlaceholderTextColour {
            get {
                // This is read back from the brush; a non-solid brush reads as Transparent.
                var placeholderColor = placeholder.Foreground as SolidColorBrush;
                return placeholderColor == null ? Colour.Transparent : placeholderColor.Color;
            }
            set {
                placeholder.Foreground = value;
            }
        }
        public string PlaceholderText {
            get {
                return placeholder.Text;
            }
            set {
                placeholder.Text = value;
            }
        }
        public HorizontalGravity HorizontalGravity {
            get {
                return horizontalGravity;
            }
            set {
                horizontalGravity = value;
                // Any value other than Centre or Right falls back to left alignment.
                var alignment = value == HorizontalGravity.Centre ? TextAlignment.Center : value == HorizontalGravity.Right ? TextAlignment.Right : TextAlignment.Left;
                textBox.TextAlignment = alignment;
                placeholder.TextAlignment = alignment;
                // A password box has no text alignment, so its content is aligned instead.
                passwordBox.HorizontalContentAlignment = value == HorizontalGravity.Centre ? HorizontalAlignment.Center : value == HorizontalGravity.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }
        }
        public VerticalGravity VerticalGravity {
            get {
                return verticalGravity;
            }
            set {
                verticalGravity = value;
                // Any value other than Top or Bottom centres the text.
                var alignment = value == VerticalGravity.Top ? VerticalAlignment.Top : value == VerticalGravity.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Center;
                textBox.VerticalContentAlignment = alignment;
                passwordBox.VerticalContentAlignment = alignment;
                // The text block has no content alignment, so it is placed within the grid cell
                // instead.
                placeholder.VerticalAlignment = alignment;
            }
        }
        /// <summary>
        /// Return starts a new line and long lines wrap.
        /// </summary>
        public bool IsMultiLine {
            get {
                return textBox.AcceptsReturn;
            }
            set {
                // Only the text box changes; a masked field stays on one line.
                textBox.AcceptsReturn = value;
                textBox.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap;
            }
        }
        /// <summary>
        /// Switching carries the text over between the text box and the password box.
        /// </summary>
        public bool IsMasked {
            get {
                return passwordBox.Visibility == Visibility.Visible;
            }
            set {
                // Setting the current state does nothing, so no text is copied and no event is
                // raised.
                if (value != IsMasked) {
                    // This is read before the switch, while Text still reads from the old box.
                    var text = Text;
                    passwordBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    textBox.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                    // This is written after the switch, so it lands in the box now visible; the
                    // old box keeps its content.
                    Text = text;
                }
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        void OnTextChanged() {
            // Hidden, not Collapsed, so showing or hiding the placeholder never changes the
            // field's layout size.
            placeholder.Visibility = string.IsNullOrEmpty(Text) ? Visibility.Visible : Visibility.Hidden;
            // This is raised after the placeholder is updated, so a listener sees the placeholder
            // in step with the text.
            TextChanged?.Invoke(this, new TextChangedEventArgs(Text));
        }
    }
}
