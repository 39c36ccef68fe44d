/*
 * Pairs an optional trace severity with its display text, both set once in the constructor; a null
 * severity is kept as given.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideVik.ApplicationServer.UI.UserControls
{
    public class SeverityFilterEntry
    {
        public SeverityFilterEntry(AppTraceSeverity? severity, IMultiLanguageText text)
        {
            Severity = severity;
            Text = text;
        }

        public AppTraceSeverity? Severity { get; private set; }
        public IMultiLanguageText Text { get; private set; }
    }
}
