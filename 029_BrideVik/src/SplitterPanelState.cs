/*
 * Holds a fixed pair of expanded flag and extent and turns it into and back from a comma-separated
 * text form. Both values are written and read with the invariant culture, so the text parses the
 * same under any locale. For example, (true, 250.5) becomes "True,250.5", and parsing that string
 * gives the same pair back.
 */
using System;
using System.Linq;

namespace BrideVik
{
    /// <summary>
    /// Zustand von SplitterPanel-Instanzen. Hier wird gesetzt ob der Panel aufgeklappt ist bzw. zugeklappt und die Groesse im aufgeklappten Zustand wird auch hier gestellt.
    /// </summary>
    public class SplitterPanelState
    {
        public bool IsExpanded { get; }

        public double Extent { get; }

        public SplitterPanelState(bool isExpanded, double extent)
        {
            IsExpanded = isExpanded;
            Extent = extent;
        }

        public string ToPersistenceString()
        {
            return string.Join(",",
                    IsExpanded.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Extent.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static SplitterPanelState FromPersistenceString(string persistenceString)
        {
            if (string.IsNullOrEmpty(persistenceString))
            {
                return null;
            }

            // Malformed input throws inside the try and is traced; the method then returns null,
            // as it does for empty input. Malformed input here means fewer than two parts, a first
            // part that is not a boolean, or a second part that is not a number. Parts beyond the
            // second are ignored.
            try
            {
                var parts = persistenceString.Split(',');
                var isExpanded = bool.Parse(parts[0]);
                var extent = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                return new SplitterPanelState(isExpanded, extent);
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex);
            }

            return null;
        }
    }
}
