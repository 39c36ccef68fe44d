namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the possible results of a notification request.
    /// </summary>
    public enum SendNotificationResultType
    {
        /// <summary>
        /// The notification request has been processed successfully.
        /// </summary>
        Succeeded = 0,

        /// <summary>
        /// The notification request failed.
        /// </summary>
        UnknownError = 1
    }
}
