/*
 * Immutable result of IsPortForwardingInstalled: the port state, an address and, for Opened, the
 * matching mapping.
 */
using System.Net;
using BrideVik.ApplicationServer.Configuration.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.PortMapping
{
    public sealed class PortStateResult
    {
        public PortState PortState { get; }
        /// <summary>
        /// Holds the matched rule's internal address, the foreign address for WrongClientIpAddress,
        /// null for NatDeviceNotFound, or IPAddress.None for Closed.
        /// </summary>
        public IPAddress LocalIpAddress { get; }
        public PortMappingData PortMappingData { get; }

        public PortStateResult(PortState portState, IPAddress localIpAddress, PortMappingData portMappingData = null)
        {
            PortState = portState;
            LocalIpAddress = localIpAddress;
            PortMappingData = portMappingData;
        }
    }
}
