/*
 * Holds one port mapping as plain settable properties with no validation, pairing external and
 * internal address and port for a protocol, with description, lifetime and optional expiry.
 */
using System;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
public class PortMappingData
{
    public string Protocol
    {
        get; set;
    }

    public int ExternalPort {
        get; set;
    }

    public string ExternalAddress
    {
        get; set;
    }

    public int InternalPort
    {
        get; set;
    }

    public string InternalAddress
    {
        get; set;
    }

    public string Description
    {
        get; set;
    }

    public DateTime? ExpirationUtc
    {
        get; set;
    }

    public int Lifetime
    {
        get; set;
    }

    public bool IsPerament
    {
        get; set;
    }
}
}
