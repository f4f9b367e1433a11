/*
 * Progress bar for the shared UI layer that maps a 0-to-1 Progress onto a WPF ProgressBar and can
 * slide to a new value. Both the Progress setter and SetProgress assign the base Value.
 * SetProgress then starts or clears an animation on that same property, so the drawn value and the
 * stored one agree once any animation ends.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// WPF progress bar, 5 high, running from 0 to 1.
    /// </summary>
    public class XProgressBar : System.Windows.Controls.ProgressBar, IProgressBar {
        public XProgressBar() {
            // With this range, the base range control coerces any value outside 0 to 1, so setting
            // 1.5 shows a full bar.
            Minimum = 0;
            Maximum = 1;
            Height = 5;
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

        public float Progress {
            get {
                return (float)Value;
            }
            set {
                SetProgress(value, false);
            }
        }

        /// <summary>
        /// An animated change slides to the new value over a quarter of a second; the animation
        /// then stops and leaves the value set here.
        /// </summary>
        public void SetProgress(float progress, bool animated) {
            // Reading Value while an earlier animation runs gives its current animated value, so a
            // new slide starts where the bar is drawn.
            var from = Value;
            Value = progress;
            // Passing null removes any running animation, so an unanimated set shows at once
            // instead of being masked by a slide still in progress.
            BeginAnimation(ValueProperty, animated ? new DoubleAnimation(from, progress, TimeSpan.FromSeconds(0.25)) { FillBehavior = FillBehavior.Stop } : null);
        }
    }
}
