using System.Collections.Generic;

namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
    /// <summary>
    /// Wrapper class representing a dropped (i.e. undelivered) udp push notification.
    /// </summary>
    public class DroppedUdpPushNotification
    {
        /// <summary>
        /// Gets the push notification.
        /// </summary>
        public PushNotification PushNotification { get; private set; }

        /// <summary>
        /// Gets the user which may request the notification package again.
        /// </summary>
        public IEnumerable<UdpNotificationUser> RetryUsers { get; private set; }

        /// <summary>
        /// Constructor initializing push notification and retry users.
        /// </summary>
        /// <param name="pushNotification">PushNotification instance.</param>
        /// <param name="retryUsers">Users which may request the notification package again.</param>
        public DroppedUdpPushNotification(PushNotification pushNotification, IEnumerable<UdpNotificationUser> retryUsers)
        {
            // Both values are stored as given without checks, so either may be null and the retry
            // users are not copied.
            PushNotification = pushNotification;
            RetryUsers = retryUsers;
        }
    }
}
