/*
 * Property ids for message system diagnosis. Trigger data point reads, message data point reads
 * and archive saves each have a last error text plus minimum, maximum and last times, and there is
 * one general error text.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum MessageSystemPropertyIdType
    {
        ReadTriggerDataPointsLastErrorText,
        ReadTriggerDataPointsMinTime,
        ReadTriggerDataPointsMaxTime,
        ReadTriggerDataPointsLastTime,
        ReadMessageDataPointsLastErrorText,
        ReadMessageDataPointsMinTime,
        ReadMessageDataPointsMaxTime,
        ReadMessageDataPointsLastTime,
        ArchiveSaveLastErrorText,
        ArchiveSaveMinTime,
        ArchiveSaveMaxTime,
        ArchiveSaveLastTime,
        GeneralLastErrorText,
    }
}
