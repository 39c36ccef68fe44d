/*
 * Supplies a shared light gray brush for controls.
 */
using System.Windows.Media;

namespace BrideVik.ApplicationServer.UI._Controls
{
    public static class AppManagerControlUtilities
    {
        public static Brush GrayBrush
        {
            get
            {
                // Each access runs the converter again on the hex color text.
                var converter = new BrushConverter();
                var brush = (SolidColorBrush)converter.ConvertFrom("#D8D9E1");
                return brush;
            }
        }
    }
}
