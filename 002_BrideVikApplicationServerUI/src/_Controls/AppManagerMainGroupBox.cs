using System.Windows;

namespace BrideVik.ApplicationServer.UI
{
    /// <summary>
    /// Group box of a main window tab; its header is bold.
    /// </summary>
    public class AppManagerMainGroupBox : ExtendedGroupBox
    {
        public AppManagerMainGroupBox()
        {
            HeaderFontWeight = FontWeights.SemiBold;
            Margin = MarginToTopGroupBox;
        }
    }
}
