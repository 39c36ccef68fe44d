/*
 * Holds one text line shown below the diagram and its horizontal alignment. Both are set once in
 * the constructor and cannot change afterwards.
 */
using System.Windows;

namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public sealed class CommunicationAreaNote
    {
        public CommunicationAreaNote(string text, HorizontalAlignment horizontalAlignment)
        {
            Text = text;
            HorizontalAlignment = horizontalAlignment;
        }

        public string Text { get; }

        public HorizontalAlignment HorizontalAlignment { get; }
    }
}
