namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the available license features of the HMI Gateway / Direct.
    /// </summary>
    public enum LicenseFeatureType
    {
        /// <summary>
        /// The basic feature set.
        /// </summary>
        Basic = 0,

        /// <summary>
        /// The special feature that allows HMIG to access the project even when working in relay mode.
        /// </summary>
        RelayMode = 1
    }
}
