namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the possible results of a domain login request.
    /// </summary>
    public enum DomainLoginResultType
    {
        /// <summary>
        /// The domain login request has been processed successfully.
        /// </summary>
        Succeeded = 0,

        /// <summary>
        /// The name used for the domain login has not been set.
        /// </summary>
        NameNotSet = 1,

        /// <summary>
        /// The name used for the domain login is still in use.
        /// </summary>
        NameNotAvailable = 2,

        /// <summary>
        /// The password used for the domain login has not been set.
        /// </summary>
        PasswordNotSet = 3,

        /// <summary>
        /// The password used for the domain login is not correct.
        /// </summary>
        WrongPassword = 4,

        /// <summary>
        /// The domain login request failed due to an unspecified error.
        /// </summary>
        UnknownError = 5,
    }
}
