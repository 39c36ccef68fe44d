namespace BrideVik.Web.Interfaces
{
    /// <summary>
    /// Represents the type of business information files.
    /// </summary>
    public enum BusinessInformationFileType
    {
        /// <summary>
        /// The file contains data about the different currencies.
        /// </summary>
        Currencies = 0,

        /// <summary>
        /// The file contains data about the different tax rules.
        /// </summary>
        TaxRules = 1,

        /// <summary>
        /// The file contains data about the company profiles.
        /// </summary>
        CompanyProfile = 2,
    }
}
