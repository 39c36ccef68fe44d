/*
 * Stacks the area notes vertically, one TextBlock per note that wraps at 600 units wide and keeps
 * the note's own horizontal alignment; an empty sequence gives an empty panel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public class NotesPanel : StackPanel
    {
        public NotesPanel(IEnumerable<CommunicationAreaNote> notes)
        {
            foreach (var communicationAreaNote in notes)
            {
                var textBlock = new TextBlock
                {
                    Text = communicationAreaNote.Text,
                    HorizontalAlignment = communicationAreaNote.HorizontalAlignment,
                    MaxWidth = 600,
                    TextWrapping = TextWrapping.Wrap,
                };
                Children.Add(textBlock);
            }

        }
    }
}
