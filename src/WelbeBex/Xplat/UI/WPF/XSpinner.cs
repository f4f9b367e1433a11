/*
 * Busy indicator for the shared UI layer: an elliptical ring whose stroke is a gradient built from
 * Colour, spun by animating a rotate transform. Start shows the spinner and begins an endless
 * one-second turn. Stop removes the animation and hides the spinner, so the two calls switch
 * visibility and motion together.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// A ring fading from Colour to clear that turns once a second while started; it is hidden
    /// while stopped. 30 by 30 unless sized otherwise.
    /// </summary>
    public class XSpinner : Grid, ISpinner {
        /// <summary>
        /// The ring's RenderTransform and the animation share this transform; Start and Stop drive
        /// only its Angle.
        /// </summary>
        readonly RotateTransform rotation = new RotateTransform();
        readonly Ellipse ring = new Ellipse { StrokeThickness = 3 };
        Colour colour;

        public XSpinner() {
            Width = 30;
            Height = 30;
            // This makes the ring turn about its centre; the default origin would swing it around
            // its top-left corner.
            ring.RenderTransformOrigin = new Point(0.5, 0.5);
            ring.RenderTransform = rotation;
            Children.Add(ring);
            Colour = Colour.Black;
            IsHidden = true;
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

        public Colour Colour {
            get {
                return colour;
            }
            set {
                colour = value;
                // Each set makes a new brush; angle 90 runs the gradient from the top of the ring
                // to the bottom.
                ring.Stroke = new LinearGradientBrush(value, value.WithAlpha(0), 90);
            }
        }

        public void Start() {
            IsHidden = false;
            // BeginAnimation replaces any animation already running, so a second Start restarts
            // the turn from 0 rather than adding another.
            rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        public void Stop() {
            // Removing the animation returns Angle to its base value, 0, so the ring stops
            // upright.
            rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            IsHidden = true;
        }
    }
}
