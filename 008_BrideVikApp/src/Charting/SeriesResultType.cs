namespace BrideVik.App.Charting
{
    /// <summary>
    /// Outcome of creating the data of one chart series.
    /// </summary>
    public enum SeriesResultType
    {
        Succeeded,
        SeriesDataPointNotSet,
        NotConnected,
        NoDataAvailable,
        DataTypeError,
        DataTimeOrderError,
        NoChartTypeConversion,
        UnknownError
    }
}
