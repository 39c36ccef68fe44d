/*
 * Gateway reachability results: alive, not alive, end point unreachable, or other error.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum GatewayReachabilityViaMessagingServiceType
    {
        OkAlive,
        ErrorNotAlive,
        FailEndpointNotReachable,
        Error
    }
}
