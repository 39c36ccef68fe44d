using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App.Charting
{
    /// <summary>
    /// Access of a chart to the current data point values and texts of the app.
    /// </summary>
    public interface IChartDataAccess
    {
        /// <summary>
        /// Current value of a data point; data tables come as IEnumerable of string[] rows, null when not available.
        /// </summary>
        object GetDataPointValue(string dataPointName);

        /// <summary>
        /// Display text of a text description.
        /// </summary>
        string GetText(TextDescription textDescription);

        /// <summary>
        /// Display text of a text id.
        /// </summary>
        string GetText(string textId);

        /// <summary>
        /// Whether an element with this visibility is shown.
        /// </summary>
        bool IsVisible(VisibilityDescription visibilityDescription);
    }
}
