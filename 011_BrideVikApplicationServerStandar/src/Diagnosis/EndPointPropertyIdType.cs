/*
 * Property ids for an end point diagnosis object: connection state and times, read and write
 * durations with their maxima, and the last error texts.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum EndPointPropertyIdType
    {
        CurrentConnectionState,
        LastConnectErrorText,
        LastConnectTime,
        MaxConnectTime,
        LastDisconnectedOn,
        LastReadDataPointsCount,
        LastReadTime,
        MaxReadTime,
        LastReadErrorText,
        LastWriteTime,
        MaxWriteTime,
        LastWriteErrorText,
    }
}
