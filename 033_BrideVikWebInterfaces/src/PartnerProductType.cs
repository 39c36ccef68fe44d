namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the different product variants that a partner can buy
    /// </summary>
    public enum PartnerProductType
    {
        /// <summary>
        /// A single seat license key without direct service.
        /// </summary>
        DirectLicense = 0,

        /// <summary>
        /// One Gateway seat license intended for one user; level 2 (basic) service.
        /// </summary>
        BasicLicense = 1,

        /// <summary>
        /// One Gateway seat license intended for 10 users; level 3 (standard) service.
        /// </summary>
        StandardLicense = 2,

        /// <summary>
        /// One Gateway seat license intended for 10 users; level 4 (pro) service.
        /// </summary>
        ProLicense = 3,

    }
}
