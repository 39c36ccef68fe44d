/*
 * The chart kinds a chart panel can take; Line is the zero default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ChartType
    {
        Line,
        StackedColumn,
        Simple,
        Numeric,
        Analog,
        Horizontal,
        Vertical,
        Pie,
        Doughnut
    }
}
