/*
 * Text button for the shared UI layer, built from a WPF Border and one label. The mouse handlers
 * track a press in the pressed flag and swap in the highlighted background and text colours while
 * it lasts. Actioned fires on release only if the press began here and the pointer never left. The
 * normal colours are stored apart from the live Background and label colour, so un-highlighting
 * restores them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// Border around one XLabel, the Label; it takes its highlighted colours while the left button
    /// is held down on it, and is drawn half transparent while disabled.
    /// </summary>
    public class XTextButton : Border, ITextButton {
        Colour backgroundColour;
        Colour textColour;
        Colour? highlightedBackgroundColour;
        Colour? highlightedTextColour;
        /// <summary>
        /// A press sets this, and a release or the pointer leaving clears it, so dragging off the
        /// button and letting go elsewhere does not fire Actioned.
        /// </summary>
        bool pressed;

        public XTextButton() {
            SnapsToDevicePixels = true;
            // Label must exist before TextColour and Font are used, because those setters write
            // straight through to it.
            Label = new XLabel();
            Label.HorizontalGravity = HorizontalGravity.Centre;
            Child = Label;
            TextColour = Colour.Black;
            // Only opacity marks the disabled state; WPF routes no mouse input to a disabled
            // element, so it neither highlights nor fires.
            IsEnabledChanged += (sender, e) => Opacity = IsEnabled ? 1 : 0.5;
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
        /// The label that shows Text; its gravity places the text in the button.
        /// </summary>
        public XLabel Label { get; private set; }

        public float BorderWidth {
            get {
                // The setter writes one uniform thickness; the getter returns only the left side,
                // which matches it unless BorderThickness is set directly.
                return (float)BorderThickness.Left;
            }
            set {
                BorderThickness = new Thickness(value);
            }
        }
        /// <summary>
        /// A brush that is not a SolidColorBrush reads back as Transparent.
        /// </summary>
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
                // Same rule as BorderWidth: one radius for all corners, read back from the
                // top-left.
                return (float)base.CornerRadius.TopLeft;
            }
            set {
                base.CornerRadius = new CornerRadius(value);
            }
        }
        /// <summary>
        /// Until set, the highlighted colours are the normal ones.
        /// </summary>
        public Colour HighlightedBackgroundColour {
            get {
                return highlightedBackgroundColour ?? backgroundColour;
            }
            set {
                highlightedBackgroundColour = value;
            }
        }
        public Colour HighlightedTextColour {
            get {
                return highlightedTextColour ?? textColour;
            }
            set {
                highlightedTextColour = value;
            }
        }
        public Font Font {
            get {
                return Label.Font;
            }
            set {
                Label.Font = value;
            }
        }
        public Colour TextColour {
            get {
                return textColour;
            }
            set {
                textColour = value;
                // During a press this replaces the highlighted colour on the label until the press
                // ends.
                Label.TextColour = value;
            }
        }
        public string Text {
            get {
                return Label.Text;
            }
            set {
                Label.Text = value;
            }
        }

        public event EventHandler Actioned;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            pressed = true;
            SetHighlighted(true);
        }
        /// <summary>
        /// Fires only for a release that follows a press on this button.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            // Colours are restored on every release, whether a press was tracked or not.
            SetHighlighted(false);
            if (pressed) {
                pressed = false;
                Actioned?.Invoke(this, EventArgs.Empty);
            }
        }
        protected override void OnMouseLeave(MouseEventArgs e) {
            base.OnMouseLeave(e);
            // Leaving cancels the press; re-entering and releasing does not fire, because only a
            // new press sets the flag again.
            pressed = false;
            SetHighlighted(false);
        }

        void SetHighlighted(bool highlighted) {
            // The highlighted getters fall back to the normal colours, so with none set a press
            // shows no change.
            Background = highlighted ? HighlightedBackgroundColour : backgroundColour;
            Label.TextColour = highlighted ? HighlightedTextColour : textColour;
        }
    }
}
