/*
 * Outcomes of installing an application: success, failure, bad packet, missing id, duplicate name,
 * interface version too high, or denied access.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum InstallApplicationResultType
    {
        Installed,
        InstallationFailed,
        InvalidPacket,
        MissingApplicationId,
        UniqueApplicationNameExists,
        AppManagerInterfaceVersionIsToHigh,
        Unauthorized,
        ControlForbidden
    }
}
