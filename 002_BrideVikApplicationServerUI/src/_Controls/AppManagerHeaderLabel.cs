using System.Windows;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Centred header text of an App Manager panel, e.g. the hint that nothing is selected.
    /// </summary>
    public class AppManagerHeaderLabel : ExtendedLabel
    {
        public AppManagerHeaderLabel()
        {
            FontSize = 16;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Foreground = Styles.Theme.UnifiedEBrush;
        }
    }
}
