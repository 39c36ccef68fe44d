using System.Windows.Media;

namespace BrideVik
{
    /// <summary>
    /// Colours of the current theme; there is one theme, described by Styles.Theme.
    /// </summary>
    public sealed class ThemeManager
    {
        public static ThemeManager Instance { get; } = new ThemeManager();

        private ThemeManager()
        {
        }

        public Color InactiveTitleBackgroundColor => Styles.Theme.SelectedInactiveBackgroundColor;
    }
}
