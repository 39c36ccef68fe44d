namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// This defines, if an order is an initial order for a certain amount of machines, or
    /// if an existing license is renewed (via manual or automated service renewal).
    /// </summary>
    public enum LicenseFeeType
    {
        /// <summary>
        /// Stored numerically; add new kinds at the end only.
        /// </summary>
        Unspecified = 0,
        InitialOrder = 1,
        ServiceRenewalOrder = 2,
        AutoServiceRenewalOrder = 3,
        /// <summary>
        /// Unspecified is zero, so an uninitialised fee reads as no known kind.
        /// </summary>
        CustomUpgradeOrder = 4,
        SoftwareUpdateSupportOrder = 5,
        AddedUsersOrder = 6
    }
}
