/*
 * Property ids for overall recording diagnosis: the last read time, count and data point text,
 * plus a general error.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum OverallDataPointRecordingPropertyIdType
    {
        ReadDataPointsLastTime,
        ReadDataPointsLastCount,
        ReadDataPointsLastDataPointsText,
        GeneralLastErrorText
    }
}
