using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    /// <summary>
    /// Hands out this gateway's current identity (addresses, port, certificate, mode); null while no
    /// server address is known.
    /// </summary>
    public interface IGatewayIdentityInfoSupport
    {
        GatewayIdentityInfo GetGatewayIdentityInfo();
    }
}
