/*
 * Dataset activation modes; FromStorageOnly is the zero default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum DatasetActivationMode
    {
        FromStorageOnly,
        FromStorageAdjusted,
        FromPlcStatus
    }
}
