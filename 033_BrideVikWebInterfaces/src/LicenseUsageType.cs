namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the different license usage types.
    /// </summary>
    public enum LicenseUsageType
    {
        /// <summary>
        /// The Demo license which allows one user. The Gateway is quitted after 30 minutes usage time.
        /// </summary>
        Demo = 0,

        /// <summary>
        /// This license allows usage of the HMI Gateway service in project development and productive use environments.
        /// </summary>
        Commercial = 1,

        /// <summary>
        /// This license allows usage of the HMI Gateway service in the development shop only.
        /// </summary>
        Developer = 2
    }
}
