namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the invoicing frequency for resellers
    /// </summary>
    public enum PartnerInvoiceFrequencyType
    {
        #region Enumeration constants
        /// <summary>
        /// Means the partner gets no invoices. Might still return an email address.
        /// </summary>
        Never = 0,

        /// <summary>
        /// Means the partner gets collected invoices for all his orders for the last
        /// full calendar month.
        /// </summary>
        Monthly = 1,

        /// <summary>
        /// Means the partner gets collected invoices for all his orders for the last
        /// full quarter.
        /// </summary>
        Quarterly = 2,

        /// <summary>
        /// Means the partner gets an invoice for every order sent to HMI Suite, 
        /// immediately after the order has been processed.
        /// </summary>
        UponOrder = 3
        #endregion Enumeration constants        
    }
}
