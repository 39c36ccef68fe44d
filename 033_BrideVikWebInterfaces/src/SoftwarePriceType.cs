namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// This defines, what kind of software will be provided.
    /// </summary>
    public enum SoftwarePriceType
    {
        /// <summary>
        /// A license of the full version is delivered.
        /// </summary>
        FullVersion = 0,

        /// <summary>
        /// After the expired update support has been renewed, a new software version can be delivered.
        /// </summary>
        UpdateSupportRenewal = 1
    }
}
