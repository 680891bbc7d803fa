using System.Windows;
using System.Windows.Media;

namespace ComPortConfigurator.Services
{
    public static class ThemeManager
    {
        // The system brush keys that the standard control styles draw windows and controls with.
        private static readonly (ResourceKey Key, Color Color)[] DarkBrushes =
        {
            (SystemColors.WindowBrushKey, Color.FromRgb(0x1E, 0x1E, 0x1E)),
            (SystemColors.WindowTextBrushKey, Color.FromRgb(0xF0, 0xF0, 0xF0)),
            (SystemColors.ControlBrushKey, Color.FromRgb(0x2D, 0x2D, 0x30)),
            (SystemColors.ControlTextBrushKey, Color.FromRgb(0xF0, 0xF0, 0xF0)),
            (SystemColors.ControlLightBrushKey, Color.FromRgb(0x3E, 0x3E, 0x42)),
            (SystemColors.HighlightBrushKey, Color.FromRgb(0x26, 0x4F, 0x78)),
            (SystemColors.HighlightTextBrushKey, Color.FromRgb(0xFF, 0xFF, 0xFF)),
        };

        /// <summary>
        /// "Dark" overrides the system brushes in the application's resources with dark colours;
        /// any other value ("Light", the default) removes those overrides.
        /// </summary>
        public static void ApplyTheme(string? theme)
        {
            var resources = Application.Current.Resources;
            foreach (var (key, color) in DarkBrushes)
            {
                if (theme == "Dark")
                    resources[key] = new SolidColorBrush(color);
                else
                    resources.Remove(key);
            }
        }
    }
}
