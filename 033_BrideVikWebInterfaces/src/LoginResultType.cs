namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the type of a login result.
    /// </summary>
    public enum LoginResultType
    {
        #region Enumeration constants

        /// <summary>
        /// The user name or password is not correct.
        /// </summary>
        WrongPassword = 0,
       
        /// <summary>
        /// Device has not been registered yet.
        /// </summary>
        GatewayNotRegistered = 1,

        /// <summary>
        /// Name for the device is already in use by another device.
        /// </summary>
        GatewayNameAlreadyInUse = 2,

        /// <summary>
        /// License info is missing.
        /// </summary>
        MissingLicenseInfo = 3,

        /// <summary>
        /// The login request has been processed successfully.
        /// </summary>
        Succeeded = 4,

        /// <summary>
        /// Cannot access remote license server, only offline login is possible (ok when internet is not available).
        /// </summary>
        OnlyOfflineLoginSupported = 5,

        #endregion Enumeration constants
    }
}
