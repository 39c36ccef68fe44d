/*
 * Immutable horizontal axis whose Min, Max and tick positions use the same double scale as
 * ChartPoint.X; TimeAxisZoomer converts them back to dates for time axes. Both constructors
 * require a tick array. The shorter one leaves DisplayName, UnitName and NumberFormat null, and
 * CreateTimeAxisDescription always passes a null display name.
 */
using System;

namespace BrideVik.App.Charting
{
    public class HorizontalAxisDescription
    {
        public string DisplayName { get; }
        public string UnitName { get; }
        public string NumberFormat { get; }
        public double Min { get; }
        public double Max { get; }
        public AxisTickDescription[] Ticks { get; }

        public HorizontalAxisDescription(double min, double max, AxisTickDescription[] ticks)
        {
            if (ticks == null)
                throw new ArgumentNullException(nameof(ticks));

            Ticks = ticks;
            Min = min;
            Max = max;
        }

        public HorizontalAxisDescription(double min, double max, AxisTickDescription[] ticks, string displayName, string unitName, string numberFormat)
        {
            if (ticks == null)
                throw new ArgumentNullException(nameof(ticks));

            Ticks = ticks;
            Min = min;
            Max = max;
            DisplayName = displayName;
            UnitName = unitName;
            NumberFormat = numberFormat;
        }

    }
}
