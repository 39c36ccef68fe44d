/*
 * How a status element shows its value: text, numbers, times, states, images, bars, data points.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum StatusElementDisplayType
    {
        Text,
        Numeric,
        DateTime,
        Duration,
        OnOffState,
        ImageLabel,
        ColumnBar,
        DataPoint,
        TextMode
    }
}
