using System.Collections.Generic;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    ///     Evaluation Class for the Message Group Entry Permissions
    /// </summary>
    public sealed class PushNotificationContext
    {
        private readonly AccessControlProvider m_AccessControlProvider;
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="accessProtectedPushNotifications"></param>
        public PushNotificationContext([CanBeNull] IEnumerable<AccessProtectedObjectData> accessProtectedPushNotifications)
        {
            // A null list is replaced by an empty array, so the provider always gets a collection
            // scoped to push notification groups.
            m_AccessControlProvider = new AccessControlProvider(accessProtectedPushNotifications ?? new AccessProtectedObjectData[0], AccessProtectedObjectScope.PushNotificationGroup);
        }

        /// <summary>
        ///     Determines the message delivery permission.
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="userRole"></param>
        /// <returns></returns>
        public bool IsPushNotificationAllowed(string messageId, string userRole)
        {
            // The message id serves as the access-protected object key checked against the role.
            return m_AccessControlProvider.IsUserRoleAllowed(messageId, userRole);
        }
    }
}
