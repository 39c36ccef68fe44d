namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the possible results of a bind hardware license request.
    /// </summary>
    public enum BindHardwareLicenseResultType
    {
        /// <summary>
        /// The bind hardware license request has been processed successfully.
        /// </summary>
        Succeeded = 0,

        /// <summary>
        /// The user name or password is not correct.
        /// </summary>
        AuthenticationFailed = 1,
        
        /// <summary>
        /// The requested license is not bind hardware licensed.
        /// </summary>
        WrongLicense = 2,

        /// <summary>
        /// Bind hardware license transfers are not allowed anymore because the 
        /// hardware license transfer period has expired.
        /// </summary>
        LicenseTransferPeriodExpired = 3,

        /// <summary>
        /// All possible license bind hardware license transfers have already been used.
        /// </summary>
        AllPossibleTransfersAlreadyUsed = 4,

        /// <summary>
        /// The bind hardware license request failed due to an unspecified error.
        /// </summary>
        UnknownError = 5,
    }
}
