namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the possible results of a renewal request.
    /// </summary>
    public enum RenewLicenseResultType
    {
        /// <summary>
        /// The renewal request has been processed successfully.
        /// </summary>
        Succeeded = 0,

        /// <summary>
        /// The user name or password is not correct.
        /// </summary>
        AuthenticationFailed = 1,
        
        /// <summary>
        /// License renewal is not possible (yet) since the current license is not yet due for renewal (but might be in the 
        /// near future, please try again later).
        /// </summary>
        RenewalNotYetPossible = 2,

        /// <summary>
        /// The requested license is missing.
        /// </summary>
        MissingLicense = 3,

        /// <summary>
        /// Renewals of the current license is generally not allowed (for example we abroad license are not allowed to renew
        /// in a regular way).
        /// </summary>
        RenewalNeverAllowed = 4,

        /// <summary>
        /// The license renewal request failed due to an unspecified error.
        /// </summary>
        OtherError = 5,

        /// <summary>
        /// If ForceLicenseTemplateId has been set in the request, the license server must make sure that
        /// the template can be accessed and has the appropriate major version (e.g. all 1.x versions for 1.x license).
        /// This error occurs when one of those preconditions is not fulfilled.
        /// </summary>
        InvalidForceLicenseTemplate = 6
    }
}
