/*
 * Returns the operator devices granted push notifications for a message id.
 */
using System.Collections.Generic;

namespace BrideVik.ApplicationServer.Standard.OperatorDevices
{
    public interface IGrantedPushNotificationSupport
    {
        IEnumerable<IOperatorDevice> GetGrantedUsers(string messageId);
    }
}
