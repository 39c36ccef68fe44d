/*
 * State of the active dataset; NoDatasetLoaded is the zero default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ActiveDatasetState
    {
        NoDatasetLoaded,
        Activating,
        Activated
    }
}
