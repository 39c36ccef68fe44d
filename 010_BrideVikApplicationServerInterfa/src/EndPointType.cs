/*
 * Tells whether an end point is an adapter or local data points.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum EndPointType
    {
        Adapter,
        LocalDataPoints
    }
}
