/*
 * Wraps the MahApps toggle switch so it can serve as a cross-platform toggle. The constructor
 * applies the Windows 10 style and pink brushes. The properties map visibility, size, background
 * and the on state onto the WPF control, and WPF's Checked and Unchecked events become
 * ValueChanged. On and SetOn both only set IsChecked, so any change of state, from code or from a
 * click, goes through the same event path.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MahApps.Metro.Controls;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.UI.WPF;

namespace tordaVel.UI.Views {
    public class ToggleSwitch : MahApps.Metro.Controls.ToggleSwitch, IToggleSwitch, IView {
        public ToggleSwitch ()
        {
            Configure ();
            // This assignment resolves to the int Width property below, which writes the WPF
            // Width.
            Width = 48;

            Checked += OnChecked;
            Unchecked += OnUnchecked;
            Style = FindResource ("MahApps.Metro.Styles.ToggleSwitch.Win10") as System.Windows.Style;

        
            // The on track uses a pink two shades lighter than the thumb's pink.
            OnSwitchBrush = BrandColour.Pink.LighterShade (2).AsBrush ();
            OffSwitchBrush = (WelbeBex.Xplat.UI.Colour.FromRGB (220, 220, 220)).AsBrush ();
            ThumbIndicatorBrush = BrandColour.Pink.AsBrush ();

            SnapsToDevicePixels = true;
        }

        public void ConfigureDefaults ()
        {
            Configure ();
        }

        void Configure ()
        {
        }

        public bool IsHidden {
            // Hidden keeps the switch's layout space. Setting false makes it Visible, and a
            // Collapsed switch reads as not hidden.
            get { return Visibility == Visibility.Hidden; }
            set {
                Visibility = value ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the WPF double Width; the getter truncates the measured width toward zero, so 47.8
        /// reads as 47.
        /// </summary>
        public int Width {
            get {
                return (int)this.GetWidth ();
            }
            set {
                base.Width = value;
            }
        }

        public int Height {
            get {
                return (int)this.GetHeight ();
            }
            set {
                base.Height = value;
            }
        }

        public float WidthFloat { get { return this.GetWidth (); } }
        public float HeightFloat { get { return this.GetHeight (); } }

        public Colour BackgroundColour {
            // Returns transparent when the background is null or is not a solid colour brush, such
            // as a gradient.
            get { return ((Background as SolidColorBrush)?.Color) ?? Colour.Transparent; }
            set {
                Background = (SolidColorBrush)value;
            }
        }


        public bool On {
            // IsChecked is a nullable bool, so an indeterminate null reads as off.
            get { return IsChecked == true; }
            set {
                SetOn (value, animated: false);
            }
        }

        /// <summary>
        /// Applies the state immediately whatever the animated flag says; On passes false.
        /// </summary>
        public void SetOn (bool on, bool animated)
        {
            IsChecked = on;
        }

        /// <summary>
        /// ValueChanged fires for code and user changes alike and always reports them as from the
        /// user.
        /// </summary>
        void OnChecked (object sender, RoutedEventArgs e)
        {
            ValueChanged?.Invoke (this, new ToggleSwitchValueChangedEventArgs (on: true, isFromUserInteraction: true));
        }

        void OnUnchecked (object sender, RoutedEventArgs e)
        {
            ValueChanged?.Invoke (this, new ToggleSwitchValueChangedEventArgs (on: false, isFromUserInteraction: true));
        }

        public event EventHandler<ToggleSwitchValueChangedEventArgs> ValueChanged;
    }
}
