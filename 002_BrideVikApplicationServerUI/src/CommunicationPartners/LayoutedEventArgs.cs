/*
 * Carries the size the layout pass computed, sent with AreaPanel's Layouted event.
 */
using System.Windows;


namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public class LayoutedEventArgs : System.EventArgs
    {
        public Size DesiredSize { get; }

        public LayoutedEventArgs(Size desiredSize)
        {
            DesiredSize = desiredSize;
        }
    }
}
