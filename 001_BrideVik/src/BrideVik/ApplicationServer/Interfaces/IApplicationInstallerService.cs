/*
 * Declares a WCF service contract whose three operations list, install and update applications,
 * each taking one request object.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace BrideVik.ApplicationServer.Interfaces
{
    [ServiceContract]
    public interface IApplicationInstallerService
    {
        #region Methods

        /// <summary>
        /// WebInvoke without arguments exposes the operation over HTTP as a POST.
        /// </summary>
        [OperationContract, WebInvoke]
        GetInstalledApplicationsResult GetInstalledApplications(GetInstalledApplicationsRequest request);

        [OperationContract, WebInvoke]
        InstallApplicationResultType InstallApplication(InstallApplicationRequest request);

        [OperationContract, WebInvoke]
        UpdateApplicationResultType UpdateApplication(UpdateApplicationRequest request);

        #endregion
    }
}
