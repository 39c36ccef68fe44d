/*
 * Category label for a chart point. Index is zero-based, and ChartPoint turns it into X = Index +
 * 1; Color may be null.
 */
namespace BrideVik.App.Charting
{
    public class ChartLabelDescription
    {
        public string DisplayText { get; }
        public int Index { get; }
        public string Color { get; }

        public ChartLabelDescription(string displayText, string color, int index)
        {
            DisplayText = displayText;
            Color = color;
            Index = index;
        }
    }
}
