/*
 * Carries one network adapter's details as plain settable properties with no checks: its
 * identifier, name, interface type, status, first address and internet reachability.
 */
using System;
using System.Net.NetworkInformation;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
public class NetworkConnectionData
{
    public Guid AdapterId
    {
        get; set;
    }
    public string FirstAddress
    {
        get; set;
    }

    public NetworkInterfaceType NetworkInterfaceType {
        get; set;
    }

    public bool IsConnectedToInternet {
        get; set;
    }

    public OperationalStatus OperationalStatus {
        get; set;
    }

    public string Name {
        get; set;
    }
}
}
