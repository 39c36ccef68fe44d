namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the different license period usage types of a license. Besides pure service license billing,
    /// there will be different ways to determine the service (subscription) or usage (perpetual) period.
    /// </summary>
    public enum LicensePeriodUsageType
    {
        /// <summary>
        /// Pay regularly for the right to use, including service and maintenance (and software updates)
        /// </summary>
        Subscription = 0,

        /// <summary>
        /// Pay once for the upfront license and use the initial version including level 1 service forever.
        /// Any future service or software updates have to be bought separately as well.
        /// </summary>
        Perpetual = 1
    }
}
