namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents which persons shall receive the email with the license keys
    /// </summary>
    public enum PartnerLicenseKeysRecipientType
    {
        #region Enumeration constants

        /// <summary>
        /// Always explicitly provide an email address (will be persisted in database)
        /// </summary>
        None = 0,

        /// <summary>
        /// Sends to the partner email / user account
        /// </summary>
        EmailToPartner = 1,

        /// <summary>
        /// Sends to the customer account who ordered
        /// </summary>
        EmailToCustomer = 2,
        #endregion Enumeration constants
    }
}
