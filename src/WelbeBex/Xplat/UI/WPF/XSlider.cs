/*
 * Slider for the shared UI layer running from 0 to 1, with a float Value and its own ValueChanged
 * event hiding the base one. Changes made in code go through SetValue, which raises isSettingValue
 * around the base assignment. OnValueChanged is called during that assignment and reads the flag
 * to mark the change as not made by the user.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// WPF slider from 0 to 1. ValueChanged tells a change the user made from one set in code, so
    /// that a value set from playback does not seek.
    /// </summary>
    public class XSlider : Slider, ISlider {
        /// <summary>
        /// This is true only while SetValue is assigning the base value; any other change, such as
        /// a drag or a click on the track, reports as user-made.
        /// </summary>
        bool isSettingValue;

        public XSlider() {
            Minimum = 0;
            Maximum = 1;
            // A click on the track moves the thumb straight to that point instead of stepping by a
            // large change.
            IsMoveToPointEnabled = true;
            VerticalAlignment = VerticalAlignment.Center;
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

        new public float Value {
            get {
                return (float)base.Value;
            }
            set {
                SetValue(value, false);
            }
        }

        /// <summary>
        /// The value is set at once, animated or not.
        /// </summary>
        public void SetValue(float value, bool animated) {
            isSettingValue = true;
            // If the value equals the current one, the base control raises no change, so no event
            // fires.
            base.Value = value;
            isSettingValue = false;
        }

        new public event EventHandler<SliderValueChangedEventArgs> ValueChanged;

        protected override void OnValueChanged(double oldValue, double newValue) {
            base.OnValueChanged(oldValue, newValue);
            // The second argument is true for a user change; newValue is already clamped to 0 to
            // 1.
            ValueChanged?.Invoke(this, new SliderValueChangedEventArgs((float)newValue, !isSettingValue));
        }
    }
}
