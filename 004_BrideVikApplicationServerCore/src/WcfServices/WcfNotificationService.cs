/*
 * Lets a client fetch pending push notifications for its device and then confirm each one by id,
 * both over WCF. Each operation first turns a null request into a 400 fault. It then resolves the
 * request's UserToken into an application service and a user through
 * WcfServiceUtilities.GetAccessInfos, and answers 403 when that fails. Only then does it delegate
 * to the application's PushNotificationDispatcher, keyed by the user's GatewayOperatorDeviceName.
 */
using BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Core.WcfServices
{
    /// <summary>
    /// PerCall gives every request its own instance and Multiple lets requests run in parallel
    /// without a synchronization context. The class has no fields, so no state is shared between
    /// calls.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall,
                                           ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple,
                                           UseSynchronizationContext = false)]
    public class WcfNotificationService : INotificationService
    {
        public AppNotification[] GetPendingNotifications(GetPropertyRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing",
                                                    System.Net.HttpStatusCode.BadRequest);
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    System.Net.HttpStatusCode.Forbidden);
            }

            // Notifications are looked up by device name, not by user, so two users with the same
            // device name pass the same key.
            return appService.PushNotificationDispatcher.GetPendingNotifications(accessUser.GatewayOperatorDeviceName);
        }

        public void ConfirmNotification(ConfirmNotificationRequest request)
        {
            if (request == null)
            {
                throw new DetailedWebFaultException("Request data missing",
                                                    System.Net.HttpStatusCode.BadRequest);
            }

            ApplicationService appService;
            User accessUser;
            if (!WcfServiceUtilities.GetAccessInfos(request.UserToken, out appService, out accessUser))
            {
                throw new DetailedWebFaultException("Application access forbidden",
                                                    System.Net.HttpStatusCode.Forbidden);
            }

            // Any confirmation type other than Received ends in a 500 fault before the dispatcher
            // is reached.
            if (request.ConfirmationType != NotificationConfirmationType.Received)
            {
                throw new DetailedWebFaultException("Only Received allowed",
                                                    System.Net.HttpStatusCode.InternalServerError);
            }

            appService.PushNotificationDispatcher.ConfirmUdpReceived(request.Id, accessUser.GatewayOperatorDeviceName);
        }
    }
}
