/*
 * Lists UPnP port accessibility states; Opened is the default, and Processing marks a check still
 * under way.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum UpnpAccessibilityState
    {
        Opened,
        Closed,
        Unknown,
        PortMappingsNotAccessible,
        NotNeeded,
        Processing
    }
}
