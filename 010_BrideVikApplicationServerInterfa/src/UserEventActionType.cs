/*
 * User event actions: SetDataPoint or SetValue.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum UserEventActionType
    {
        SetDataPoint,
        SetValue
    }
}
