/*
 * Declares three queries that return DNS, gateway and unicast IP addresses as sequences;
 * implementers choose where the addresses come from.
 */
using System.Collections.Generic;
using System.Net;

namespace Open.Nat
{
    internal interface IIPAddressesProvider
    {
        IEnumerable<IPAddress> DnsAddresses();

        IEnumerable<IPAddress> GatewayAddresses();

        IEnumerable<IPAddress> UnicastAddresses();
    }
}
