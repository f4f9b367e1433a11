/*
 * Presents a WPF check box as an on/off switch behind IToggleSwitch, mapping the IView size,
 * visibility and colour members onto WPF properties. Changes from code go through On or SetOn,
 * which set isSettingOn around the IsChecked assignment. The OnChecked and OnUnchecked overrides
 * read that flag while they raise ValueChanged, so the flag must stay set until the assignment
 * returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// WPF check box as an on/off switch. ValueChanged tells a change the user made from one set in
    /// code.
    /// </summary>
    public class XToggleSwitch : CheckBox, IToggleSwitch {
        /// <summary>
        /// True only while SetOn assigns IsChecked, so the handlers that run inside that assignment
        /// see the change as made in code.
        /// </summary>
        bool isSettingOn;

        #region IView
        public bool IsHidden {
            get {
                // A collapsed switch reads as not hidden, and setting false makes it Visible
                // again.
                return Visibility == Visibility.Hidden;
            }
            set {
                Visibility = value ? Visibility.Hidden : Visibility.Visible;
            }
        }
        public int Width {
            get {
                // The float size is truncated toward zero, e.g. 10.7 gives 10.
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
                // A brush that is not a solid colour, such as a gradient, reads as Transparent.
                return backgroundColor == null ? Colour.Transparent : backgroundColor.Color;
            }
            set {
                Background = value;
            }
        }
        public virtual void ConfigureDefaults() {
        }
        #endregion

        public bool On {
            get {
                // An indeterminate (null) state reads as off.
                return IsChecked == true;
            }
            set {
                SetOn(value, false);
            }
        }

        /// <summary>
        /// The switch changes at once, animated or not.
        /// </summary>
        public void SetOn(bool on, bool animated) {
            // WPF raises Checked or Unchecked inside the IsChecked assignment, and only when the
            // value changes, so setting the current value raises no ValueChanged.
            isSettingOn = true;
            IsChecked = on;
            isSettingOn = false;
        }

        public event EventHandler<ToggleSwitchValueChangedEventArgs> ValueChanged;

        protected override void OnChecked(RoutedEventArgs e) {
            base.OnChecked(e);
            ValueChanged?.Invoke(this, new ToggleSwitchValueChangedEventArgs(true, !isSettingOn));
        }

        protected override void OnUnchecked(RoutedEventArgs e) {
            base.OnUnchecked(e);
            ValueChanged?.Invoke(this, new ToggleSwitchValueChangedEventArgs(false, !isSettingOn));
        }
    }
}
