/*
 * Property ids for operator device request diagnosis, with parallel sets for data point reads,
 * data table reads and writes: state, timestamps, last and maximum times, and last error times.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum OperatorDeviceAppManagerRequestPropertyIdType
    {
        CurrentReadState,
        CurrentReadDataTablesState,
        LastDataPointsReadOn,
        LastReadTime,
        MaxReadTime,
        LastReadErrorOn,
        IsWithinReading,
        DataTablesLastDataPointsReadOn,
        DataTablesLastReadTime,
        DataTablesMaxReadTime,
        DataTablesLastReadErrorOn,
        DataTablesIsWithinReading,
        LastDataPointsWrittenOn,
        LastWriteTime,
        MaxWriteTime,
        LastWriteErrorOn
    }
}
