/*
 * Serves presentation details and user-session registration to clients over WCF. All four
 * operations run in the same order. A null request gives a 400 fault, and the request's UserToken
 * is resolved through WcfServiceUtilities.GetAccessInfos into the application service and user. A
 * failed lookup gives a 403 fault, and only then is the answer read from the resolved
 * ApplicationService or its PresentationService. The class holds no fields, so every call depends
 * only on its request and on what the token resolves to.
 */
using System;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    /// <summary>
    /// Each request gets a fresh instance and may run at the same time as others, which shares
    /// nothing here because the class has no instance state.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall,
                                           ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple,
                                           UseSynchronizationContext = false)]
    public sealed class WcfPresentationService : IPresentationService
    {
        public RegisterUserSessionResult RegisterUserSession(RegisterUserSessionRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing",
                                                    System.Net.HttpStatusCode.BadRequest);
            }

            User accessUser;
            ApplicationService appService;
            // Both the application service and the user come from the token alone, and neither out
            // value is read unless the lookup returns true.
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    System.Net.HttpStatusCode.Forbidden);
            }

            // The client's ApplicationInstalledOn value is passed on together with the resolved
            // user, and the result is produced by the application's PresentationService.
            return appService.PresentationService.RegisterUserSession(accessUser, request.ApplicationInstalledOn);
        }

        public string GetVersion(GetVersionRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing",
                                                    System.Net.HttpStatusCode.BadRequest);
            }

            User accessUser;
            ApplicationService appService;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    System.Net.HttpStatusCode.Forbidden);
            }

            return appService.PresentationService.GetVersion();
        }

        public DateTime GetInstalledOn(GetInstalledOnRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing",
                                                    System.Net.HttpStatusCode.BadRequest);
            }

            User accessUser;
            ApplicationService appService;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    System.Net.HttpStatusCode.Forbidden);
            }

            // Unlike the other reads in this class, the install date is taken from the
            // ApplicationService itself rather than from its PresentationService.
            return appService.InstalledOn;
        }

        public PresentationData GetPresentationData(GetPresentationDataRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing",
                                                    System.Net.HttpStatusCode.BadRequest);
            }

            User accessUser;
            ApplicationService appService;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    System.Net.HttpStatusCode.Forbidden);
            }

            // Returns the PresentationService's current PresentationData as is; the token decides
            // which application's data is returned.
            return appService.PresentationService.PresentationData;
        }
    }
}
