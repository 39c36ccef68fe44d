// Stand-in for Open.NAT's enums Protocol, PortMapper and MappingLifetime.
using System;

namespace Open.Nat
{
    public enum Protocol
    {
        Tcp,
        Udp
    }

    [Flags]
    public enum PortMapper
    {
        Pmp = 1,
        Upnp = 2
    }

    public enum MappingLifetime
    {
        Permanent,
        Session,
        Manual,
        ForcedSession
    }
}
