/*
 * Declares a WCF contract, exposed over HTTP through WebInvoke, for registering a user session and
 * fetching a version string, an installation time and presentation data, each from its own request
 * type.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace BrideVik.ApplicationServer.Interfaces
{
    [ServiceContract]
    public interface IPresentationService
    {
        #region Methods

        [OperationContract, WebInvoke]
        RegisterUserSessionResult RegisterUserSession(RegisterUserSessionRequest request);

        [OperationContract, WebInvoke]
        string GetVersion(GetVersionRequest request);

        [OperationContract, WebInvoke]
        DateTime GetInstalledOn(GetInstalledOnRequest request);

        [OperationContract, WebInvoke]
        PresentationData GetPresentationData(GetPresentationDataRequest request);

        #endregion
    }
}
