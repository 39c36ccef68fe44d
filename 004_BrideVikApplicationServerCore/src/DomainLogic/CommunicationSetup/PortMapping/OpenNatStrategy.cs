/*
 * Public facade over NatAccessWrapper: each async call runs inside a PerformanceTracer scope and
 * is awaited with ConfigureAwait(false). BuildPortDescription produces the rule description that
 * NatAccessWrapper writes when it creates a mapping and later searches for to recognize its own
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using BrideVik.App;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.PortMapping
{
    public static class OpenNatStrategy
    {
        /// <summary>
        /// This text contains the marker substring IsPortForwardingInstalled looks for, so if the
        /// marker is removed, existing rules are classified as AlreadyInUse.
        /// </summary>
        private const string m_PortRuleName = "Unified-E Server";

        public static string BuildPortDescription(string clientIpAddress, int toPort, string serverId)
        {
            // DO NOT CHANGE!!!
            // Old and new client can co-exist. The old one tries to find port rules it created itself
            // Otherwise the found port rule on the new server have to matches with the old one!

            var portDescription = new StringBuilder();

            portDescription.Append(m_PortRuleName);
            portDescription.Append(" at ");
            portDescription.Append(clientIpAddress);
            portDescription.Append(":");
            portDescription.Append(toPort.ToString(CultureInfo.InvariantCulture));
            portDescription.Append(" (");
            portDescription.Append(serverId);
            portDescription.Append(")");

            return portDescription.ToString();
        }

        public static async Task<List<PortMappingData>> GetPortMappingsAsync(IPAddress clientIpAddress)
        {
            using (new PerformanceTracer("GetPortMappingsAsync"))
            {
                return await NatAccessWrapper.GetPortMappingsAsync(clientIpAddress).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Unlike the other members, this call is neither traced nor awaited, because the
        /// classification only scans the list passed in.
        /// </summary>
        public static PortStateResult IsPortForwardingInstalled(IPAddress clientIpAddress, int port, string serverId, IEnumerable<PortMappingData> currentPortMappings)
        {
            return NatAccessWrapper.IsPortForwardingInstalled(clientIpAddress, port, serverId, currentPortMappings);
        }

        public static async Task<string> GetExternalIpAddressAsync(IPAddress clientIpAddress)
        {
            using (new PerformanceTracer("GetExternalIpAddressAsync"))
            {
                return await NatAccessWrapper.GetExternalIpAddressAsync(clientIpAddress).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// The bool from NatAccessWrapper is discarded, so callers cannot see whether the rule was
        /// created.
        /// </summary>
        public static async Task AddPortForwardingAsync(int toPort, string clientIpAddress, string serverId)
        {
            using (new PerformanceTracer("AddPortForwardingAsync"))
            {
                await NatAccessWrapper.AddPortForwardingAsync(toPort, clientIpAddress, serverId).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public static async Task<bool> RemovePortForwardingAsync(IPAddress clientIp, int toPort, string serverId, bool forceRemove = false)
        {
            using (new PerformanceTracer("RemovePortForwardingAsync"))
            {
                return await NatAccessWrapper.RemovePortForwardingAsync(clientIp, toPort, serverId, forceRemove)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// The result is discarded here as well, so a failed renewal is visible only in the trace
        /// log.
        /// </summary>
        public static async Task RenewPortForwardingAsync(int toPort, string clientIpAddress, string serverId)
        {
            using (new PerformanceTracer("RenewPortForwardingAsync"))
            {
                await NatAccessWrapper.RenewPortForwardingAsync(toPort, clientIpAddress, serverId).ConfigureAwait(false);
            }
        }
    }
}
