/*
 * Lists states of a port; Opened is the zero value, so an unset field reads as Opened, not
 * Unknown.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum PortState
    {
        Opened,
        Closed,
        AlreadyInUse,
        WrongClientIpAddress,
        NatDeviceNotFound,
        Unknown
    }
}
