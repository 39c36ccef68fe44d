using System.Windows;
using System.Windows.Media;

namespace BrideVik
{
    /// <summary>
    /// Look of the tab buttons of a ThinTabSelector in one state (selected or unselected).
    /// </summary>
    public class ThinTabButtonStyle
    {
        public Brush Background { get; set; } = Brushes.Transparent;

        public Brush Foreground { get; set; } = Brushes.Black;

        public double FontSize { get; set; } = 12;

        public bool IsBold { get; set; }

        public bool IsItalic { get; set; }

        /// <summary>
        /// Null keeps the inherited font.
        /// </summary>
        public FontFamily FontFamily { get; set; }

        public Thickness ContentPadding { get; set; } = new Thickness(8, 3, 8, 3);
    }
}
