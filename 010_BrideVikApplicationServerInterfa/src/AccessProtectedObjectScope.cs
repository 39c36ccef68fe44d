/*
 * Scopes of an access-protected object; the values are implicitly numbered from 0 in declaration
 * order.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum AccessProtectedObjectScope
    {
        AppInstance,
        HmiView,
        HmiViewContainer,
        Alarms,
        PushNotificationGroup,
        AppInstanceSparedByAppRWResult
    }
}
