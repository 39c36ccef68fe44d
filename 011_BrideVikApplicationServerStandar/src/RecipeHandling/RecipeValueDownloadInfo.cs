/*
 * Immutable pair of a data point name and the value text for it, both set once by the constructor.
 */
namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public sealed class RecipeValueDownloadInfo
    {
        public string DataPoint { get; }
        public string Value { get; }

        public RecipeValueDownloadInfo(string dataPoint, string value)
        {
            DataPoint = dataPoint;
            Value = value;
        }
    }
}
