namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// How the client shows notifications from the HMI Gateway / Direct. The numbers travel between
    /// devices and servers, so existing values must keep their numbers; new levels only get new
    /// numbers.
    /// </summary>
    public enum NotificationLevelType
    {
        /// <summary>
        /// The client will show a pop up whenever the HMI Gateway / Direct sends a notification.
        /// </summary>
        Instant = 0,

        /// <summary>
        /// The client will show a pop up whenever the HMI Gateway / Direct sends a notification
        /// with alarm level.
        /// </summary>
        Alarm = 1,

        /// <summary>
        /// The client will show a pop up that informs about the suspension but will not show any
        /// popups regarding service notifications. Notifications that are received when in this
        /// notification level will be memorized. As soon as notifications are allowed again, the 
        /// client will pop up a notification containing the early received suspension notifications.
        /// </summary>
        Suspended = 2,

        /// <summary>
        /// The client will not show any pop up whenever the HMI Gateway / Direct sends a notification.
        /// </summary>
        Off = 3
    }
}
