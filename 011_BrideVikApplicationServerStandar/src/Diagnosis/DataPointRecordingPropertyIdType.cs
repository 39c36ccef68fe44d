/*
 * Property ids for the diagnosis object of a single data point recording.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum DataPointRecordingPropertyIdType
    {
        LastLoadTime,
        LastSaveTime,
        CurrentRecordedValuesCount,
    }
}
