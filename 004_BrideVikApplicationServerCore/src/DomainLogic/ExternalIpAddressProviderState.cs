namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    /// <summary>
    /// State of the external IP address found through the UPnP router.
    /// </summary>
    public enum ExternalIpAddressProviderState
    {
        /// <summary>No query has finished yet.</summary>
        Unknown,
        /// <summary>The operation mode uses no port forwarding, so no address is looked for.</summary>
        NotNeeded,
        Valid,
        /// <summary>No router answered or it gave no external address.</summary>
        Invalid
    }
}
