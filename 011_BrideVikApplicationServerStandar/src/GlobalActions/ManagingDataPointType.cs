/*
 * Recording management requests, explicitly numbered from zero to three.
 */
namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public enum ManagingDataPointType
    {
        MaxCacheSize = 0,
        RecordingIntervalInSeconds = 1,
        RecordingCondition = 2,
        Clear = 3,
    }
}
