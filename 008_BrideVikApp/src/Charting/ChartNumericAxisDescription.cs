/*
 * Immutable numeric value axis holding its span, precomputed ticks and labelling options. For
 * non-analog charts, CreateCommonVerticalAxisDescription builds one of these from all series'
 * axes, taking the span from all of them and the text settings from the first.
 */
namespace BrideVik.App.Charting
{
    public class ChartNumericAxisDescription
    {
        public double Min { get; }
        public double Max { get; }
        public AxisTickDescription[] Ticks { get; }
        public string DisplayName { get; }
        public string UnitName { get; }
        public string NumberFormat { get; }
        public bool HideDisplayNameInAxisLabel { get; }

        public ChartNumericAxisDescription(double min, double max, AxisTickDescription[] ticks, string displayName, string unitName, string numberFormat, bool hideDisplayNameInAxisLabel)
        {
            Min = min;
            Max = max;
            Ticks = ticks;
            DisplayName = displayName;
            UnitName = unitName;
            NumberFormat = numberFormat;
            HideDisplayNameInAxisLabel = hideDisplayNameInAxisLabel;
        }
    }
}
