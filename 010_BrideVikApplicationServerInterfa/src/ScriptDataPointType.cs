/*
 * Script data point kinds: get script, set script, or both.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ScriptDataPointType
    {
        GetScript,
        SetScript,
        GetSetScript
    }
}
