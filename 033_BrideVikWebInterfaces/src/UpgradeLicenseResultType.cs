namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the possible results of a license upgrade request.
    /// </summary>
    public enum UpgradeLicenseResultType
    {
        /// <summary>
        /// The license upgrade request has been processed successfully.
        /// </summary>
        Succeeded = 0,

        /// <summary>
        /// The user name or password is not correct.
        /// </summary>
        AuthenticationFailed = 1,

        /// <summary>
        /// License upgrade is not possible (yet) since the current license cannot be upgraded because of wrong
        /// LicenseTemplate and InitialLicenseTemplate combination.
        /// </summary>
        UpgradeNotPossible = 2,

        /// <summary>
        /// The license upgrade request failed due to an unspecified error.
        /// </summary>
        OtherError = 3
    }
}
