// Stands in for MahApps.Metro's ThemeManager: named accent colours and base themes put into a window's resources.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    /// <summary>
    /// ChangeAppStyle puts AccentBrush, ThemeBackgroundBrush and ThemeForegroundBrush into the
    /// window's resources, which the stand-in's styles use.
    /// </summary>
    public static class ThemeManager
    {
        static readonly Dictionary<string, Color> accents = new Dictionary<string, Color> {
            { "Blue", Color.FromRgb(0x11, 0x9E, 0xDA) },
            { "Yellow", Color.FromRgb(0xFE, 0xDE, 0x06) }
        };

        static readonly Dictionary<string, Color[]> appThemes = new Dictionary<string, Color[]> {
            { "BaseDark", new[] { Color.FromRgb(0x25, 0x25, 0x25), Colors.White } },
            { "BaseLight", new[] { Colors.White, Colors.Black } }
        };

        /// <summary>The named accent, or null for an unknown name.</summary>
        public static Accent GetAccent(string accentName)
        {
            return accents.TryGetValue(accentName, out var colour) ? new Accent(colour) : null;
        }

        /// <summary>The named base theme, or null for an unknown name.</summary>
        public static AppTheme GetAppTheme(string appThemeName)
        {
            return appThemes.TryGetValue(appThemeName, out var colours) ? new AppTheme(colours[0], colours[1]) : null;
        }

        public static void ChangeAppStyle(Window window, Accent newAccent, AppTheme newTheme)
        {
            window.Resources["AccentBrush"] = newAccent.Brush;
            window.Resources["ThemeBackgroundBrush"] = newTheme.Background;
            window.Resources["ThemeForegroundBrush"] = newTheme.Foreground;
        }
    }

    public class Accent
    {
        internal Accent(Color colour)
        {
            Brush = new SolidColorBrush(colour);
            Brush.Freeze();
        }

        internal SolidColorBrush Brush { get; }
    }

    public class AppTheme
    {
        internal AppTheme(Color background, Color foreground)
        {
            Background = new SolidColorBrush(background);
            Background.Freeze();
            Foreground = new SolidColorBrush(foreground);
            Foreground.Freeze();
        }

        internal SolidColorBrush Background { get; }

        internal SolidColorBrush Foreground { get; }
    }
}
