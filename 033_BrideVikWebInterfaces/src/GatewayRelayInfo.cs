/*
 * Relay connection data for a gateway: relay URI, namespace, relay key and a status string.
 */
namespace BrideVik.Web.Interfaces
{
    public class GatewayRelayInfo
    {
        public string RelayUri { get; set; }

        public string Namespace { get; set; }

        public string RelayKey { get; set; }

        public string Status { get; set; }
    }
}
