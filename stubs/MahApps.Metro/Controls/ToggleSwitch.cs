// Stands in for MahApps.Metro's ToggleSwitch: an on/off switch whose track and thumb take the given brushes.
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A toggle drawn by its style (MahApps.Metro.Styles.ToggleSwitch.Win10): the track takes
    /// OnSwitchBrush or OffSwitchBrush by IsChecked, the thumb ThumbIndicatorBrush.
    /// </summary>
    public class ToggleSwitch : ToggleButton
    {
        public static readonly DependencyProperty OnSwitchBrushProperty = DependencyProperty.Register(nameof(OnSwitchBrush), typeof(Brush), typeof(ToggleSwitch));
        public static readonly DependencyProperty OffSwitchBrushProperty = DependencyProperty.Register(nameof(OffSwitchBrush), typeof(Brush), typeof(ToggleSwitch));
        public static readonly DependencyProperty ThumbIndicatorBrushProperty = DependencyProperty.Register(nameof(ThumbIndicatorBrush), typeof(Brush), typeof(ToggleSwitch));

        public Brush OnSwitchBrush
        {
            get { return (Brush)GetValue(OnSwitchBrushProperty); }
            set { SetValue(OnSwitchBrushProperty, value); }
        }

        public Brush OffSwitchBrush
        {
            get { return (Brush)GetValue(OffSwitchBrushProperty); }
            set { SetValue(OffSwitchBrushProperty, value); }
        }

        public Brush ThumbIndicatorBrush
        {
            get { return (Brush)GetValue(ThumbIndicatorBrushProperty); }
            set { SetValue(ThumbIndicatorBrushProperty, value); }
        }
    }
}
