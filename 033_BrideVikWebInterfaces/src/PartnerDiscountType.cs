namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the different reseller business models, which correspond to the different
    /// discount types applied to wholesale orders.
    /// </summary>
    public enum PartnerDiscountType
    {
        /// <summary>
        /// Reseller which only sells via wholesale
        /// </summary>
        BulkReseller = 0,

        /// <summary>
        /// A reseller which has some annual volume target and after reaching it starts receiving additional
        /// rebates on license prices. Does not have to distribute wholesale keys actively to their customers ('deep pocket').
        /// </summary>
        AnnualVolumeReseller = 1
    }
}
