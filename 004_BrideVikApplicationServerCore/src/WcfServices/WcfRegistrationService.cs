/*
 * Exposes user registration and per-user settings as WCF web operations, each handing the work to
 * the application's registration or presentation service. Each operation that takes a request
 * rejects a null request with 400. It then resolves the application and user from the request's
 * user token and the caller's IP address through WcfServiceUtilities.GetAccessInfos, answering 403
 * when that fails. Register instead looks the application up by name and checks only the IP
 * address. Operations that change data call CoreServices.RegisterDataModified. A new instance
 * serves each call and calls may run concurrently, so User objects that calls share are read under
 * a lock.
 */
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using BrideVik.ApplicationServer.Core.DomainLogic;
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.Web.Interfaces;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    /// <summary>
    /// PerCall gives each request its own instance, so no instance state is shared between
    /// requests. Multiple with UseSynchronizationContext false lets calls run in parallel on worker
    /// threads. AddressFilterMode.Any accepts messages whatever their To address.
    /// </summary>
    [ServiceBehavior(
       InstanceContextMode = InstanceContextMode.PerCall,
       ConcurrencyMode = ConcurrencyMode.Multiple,
       UseSynchronizationContext = false,
       AddressFilterMode = AddressFilterMode.Any)]
    public class WcfRegistrationService : IRegistrationService
    {
        #region IRegistrationService implementation

        public RegistrationResult Register(RegisterRequest request)
        {
            AppTracer.WriteLine("WcfRegistrationService.Register: Start");

            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            // The application is resolved by name before the IP check, so an unknown name answers
            // 404 even to a caller whose address is not allowed.
            ApplicationService application =
               CoreServices.Applications.GetApplicationByName(request.ServerApplicationName);

            if (application == null)
            {
                throw new DetailedWebFaultException("Application not found", HttpStatusCode.NotFound);
            }

            // Registration has no user token yet, so only the caller's IP address is checked here.
            // The address comes from the incoming message's remote endpoint property.
            if (!CoreServices.AccessControlService.IsIpAddressAllowed(WcfServiceUtilities.GetClientIpAddress()))
            {
                throw new DetailedWebFaultException("Failed to register new user", HttpStatusCode.Forbidden);
            }

            // A confirmation password is requested only when the application has data points that
            // need control input.
            bool needsConfirmationPassword = application.EndPointAccessService.HasControlInputRequiredDataPoints;

            RegistrationResult result = application.RegistrationService.Register(
               request.DeviceName,
               request.DeviceNotificationType,
               request.CypheredKey,
               application.ApplicationGuid.ToString(),
               needsConfirmationPassword);

            // This runs only after registration has returned, so an exception from Register skips
            // it.
            CoreServices.RegisterDataModified();

            return result;
        }

        public bool Unregister(UnregisterRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            User user;
            ApplicationService application;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            // Unlike the setters below, the modification is signalled before the unregistration
            // runs, so it is signalled even if Unregister returns false or throws.
            CoreServices.RegisterDataModified();

            return application.RegistrationService.Unregister(user);
        }

        public void ConfirmNewUserIdentity(ConfirmNewUserIdentityRequest request)
        {
            AppTracer.WriteLine("WcfRegistrationService.ConfirmNewUserIdentity: Start");

            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            User user;
            ApplicationService application;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            // The cancel flag and the resolved user are passed on unchanged. The modification is
            // signalled only after the call returns.
            application.RegistrationService.ConfirmNewUserIdentity(request.IsCanceledByUser, user);
            CoreServices.RegisterDataModified();
        }

        public ChangeControlPasswordResultType ChangeControlPassword(
            ChangeControlPasswordRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            User user;
            ApplicationService application;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            // Signalled before the password change, whatever result type that change returns.
            CoreServices.RegisterDataModified();

            // The result type from the registration service is returned unchanged, so a rejected
            // change reaches the client as a value rather than as a fault.
            return application.RegistrationService.ChangeControlPassword(
               user.UserId,
               request.OldControlPassword,
               request.NewControlPassword);
        }

        public void UpdateClientUri(UpdateClientUriRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            // Both tick values feed the trace below, which labels their difference as
            // milliseconds. For example, 1000 at start and 1042 at the end traces 42. An access
            // failure throws before the trace, so only updates that pass the check are timed.
            long t0 = SharedUtilities.GetTickCount64();

            User user;
            ApplicationService application;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            application.RegistrationService.UpdateClientUri(user.UserId, request.ClientUri);
            CoreServices.RegisterDataModified();

            AppTracer.WriteLine("UpdateClientUri took (ms): " + (SharedUtilities.GetTickCount64() - t0));
        }

        public void SetCurrentLanguage(SetCurrentLanguageRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            User user;
            ApplicationService application;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            application.RegistrationService.SetCurrentLanguage(user.UserId, request.LanguageId);
            CoreServices.RegisterDataModified();
        }

        public string GetCurrentLanguage(GetPropertyRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            User user;
            ApplicationService application;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            // Concurrent calls can reach the same User object, so its data is read under a lock on
            // it. The lock stays held during the registration service call.
            lock (user)
            {
                return application.RegistrationService.GetCurrentLanguage(user.UserId);
            }
        }

        public GetSupportedLanguagesResult GetSupportedLanguages(GetPropertyRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            User user;
            ApplicationService application;
            // The user is resolved only for the access check. The language list comes from the
            // application's presentation service and does not depend on the user.
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            LanguageInfo[] supportedLanguages = application.PresentationService.GetSupportedLanguages();
            return new GetSupportedLanguagesResult
                       {
                           SupportedLanguages = supportedLanguages
                       };
        }

        public void SetCurrentPushNotificationLevel(SetCurrentPushNotificationLevelRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            User user;
            ApplicationService application;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            application.RegistrationService.SetCurrentPushNotificationLevel(
               user.UserId, request.PushNotificationLevel);
            CoreServices.RegisterDataModified();
        }

        public NotificationLevelType GetCurrentPushNotificationLevel(GetPropertyRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing", HttpStatusCode.BadRequest);
            }

            User user;
            ApplicationService application;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out application, out user))
            {
                throw new DetailedWebFaultException("Application access forbidden", HttpStatusCode.Forbidden);
            }
            lock (user)
            {
                // Read straight from the User object, under the same lock, rather than through the
                // registration service.
                return user.PushNotificationLevel;
            }
        }

        #endregion

        #region Checking and diagnostic methods

        /// <returns>true if server is alive and responding</returns>
        public bool IsAlive()
        {
            AppTracer.WriteLine("WcfRegistrationService.IsAlive: Start");

            // WebOperationContext.Current is null when the call does not come through the WCF web
            // programming model, so headers are added only when it exists. The method returns true
            // in either case.
            if (WebOperationContext.Current != null)
            {
                OutgoingWebResponseContext ctx = WebOperationContext.Current.OutgoingResponse;
                ctx.Headers.Add("Cache-Control", "no-cache");
                ctx.Headers.Add("Pragma", "no-cache");
            }

            return true;
        }

        /// <returns>AppManager interface version</returns>
        public string AppManagerInterfaceVersion()
        {
            if (WebOperationContext.Current != null)
            {
                OutgoingWebResponseContext ctx = WebOperationContext.Current.OutgoingResponse;
                ctx.Headers.Add("Cache-Control", "no-cache");
                ctx.Headers.Add("Pragma", "no-cache");
            }
            // The same no-cache headers as IsAlive keep a client from reading a stale version
            // string from a cache.
            return ApplicationServerUtilities.AppManagerInterfaceVersionAsString;
        }

        #endregion
    }
}
