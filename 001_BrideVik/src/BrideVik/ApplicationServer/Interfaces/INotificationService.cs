using System.ServiceModel;
using System.ServiceModel.Web;

namespace BrideVik.ApplicationServer.Interfaces
{
    /// <summary>
    /// The application acts as the communication socket for push notifications to client user sessions. This is allowed if user sessions use a persistent channel.
    /// </summary>
    [ServiceContract]
    public interface INotificationService
    {
        #region Methods

        /// <summary>
        /// Retrieves all notification awaiting confirmation by the user.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="SessionNotFoundException"></exception>
        [OperationContract, WebInvoke]
        AppNotification[] GetPendingNotifications(GetPropertyRequest request);

        /// <summary>
        /// Confirms the receipt of a notification by the user.
        /// </summary>
        /// <param name="request"></param>
        [OperationContract, WebInvoke]
        void ConfirmNotification(ConfirmNotificationRequest request);

        #endregion Methods
    }
}
