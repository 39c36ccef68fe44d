/*
 * Property ids for the last error text of scripts, triggers and data point connections.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum ExtendedFunctionsPropertyIdType
    {
        ScriptLastErrorText,
        TriggerActionLastErrorText,
        DataPointConnectionLastErrorText,
    }
}
