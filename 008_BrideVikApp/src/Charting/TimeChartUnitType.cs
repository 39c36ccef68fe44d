namespace BrideVik.App.Charting
{
    /// <summary>
    /// Unit in which the ticks of a time axis are labelled.
    /// </summary>
    public enum TimeChartUnitType
    {
        Seconds,
        Minutes,
        Hours,
        Days
    }
}
