namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Used in PriceComponent to identify if we have to calculate a software or service part.
    /// </summary>
    public enum PriceType
    {
        /// <summary>
        /// Part of a price: a one-off extra, a per-user software price, or a per-user service fee.
        /// </summary>
        SoftwareExtra = 0,
        SoftwarePerUser = 1,
        ServicePerUser = 2
    }
}
