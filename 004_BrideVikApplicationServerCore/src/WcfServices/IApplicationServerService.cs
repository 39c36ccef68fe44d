using System.ServiceModel;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    /// <summary>
    /// All six device contracts in one, so the relay host can serve them through a single endpoint.
    /// </summary>
    [ServiceContract]
    public interface IApplicationServerService : IEndPointAccessService, INotificationService, IPresentationService,
                                                 IRegistrationService, IRecipeService, IApplicationInstallerService
    {
    }
}
