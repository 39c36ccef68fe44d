// Stand-in for Open.NAT's Mapping: one port forwarding rule of a router. Lifetime 0 is a permanent rule.
using System;
using System.Net;

namespace Open.Nat
{
    public class Mapping
    {
        public Mapping(Protocol protocol, int privatePort, int publicPort)
            : this(protocol, IPAddress.None, privatePort, publicPort, 0, "Open.Nat")
        {
        }

        public Mapping(Protocol protocol, IPAddress privateIP, int privatePort, int publicPort, int lifetime, string description)
        {
            Protocol = protocol;
            PrivateIP = privateIP;
            PrivatePort = privatePort;
            PublicPort = publicPort;
            Description = description;
            Lifetime = lifetime;
            LifetimeType = lifetime == 0 ? MappingLifetime.Permanent : MappingLifetime.Manual;
            Expiration = lifetime == 0 ? DateTime.MaxValue : DateTime.UtcNow.AddSeconds(lifetime);
        }

        public Protocol Protocol { get; }

        public IPAddress PrivateIP { get; }

        public IPAddress PublicIP { get; internal set; } = IPAddress.None;

        public int PrivatePort { get; }

        public int PublicPort { get; }

        public int Lifetime { get; }

        public MappingLifetime LifetimeType { get; }

        public DateTime Expiration { get; }

        public string Description { get; }
    }
}
