/*
 * Outcomes of updating an application, including missing app, mismatched ids, version too high,
 * denied access.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum UpdateApplicationResultType
    {
        Succeeded,
        Failed,
        ApplicationNotExists,
        ApplicationIdsNotMatching,
        InvalidPacket,
        AppManagerInterfaceVersionIsToHigh,
        Unauthorized,
        ControlForbidden
    }
}
