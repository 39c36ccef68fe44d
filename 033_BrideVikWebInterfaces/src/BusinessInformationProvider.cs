/*
 * Groups the currency, tax and company profile providers behind one sealed object; the constructor
 * stores each argument as given, and the getter-only properties expose them unchanged afterwards.
 */
namespace BrideVik.Web.Interfaces
{
    public sealed class BusinessInformationProvider
    {
        public CurrencyProvider Currency { get; }

        public CompanyProfileProvider CompanyProfile { get; }

        public TaxProvider Tax { get; }

        /// <summary>
        /// Arguments come in the order currency, tax, company profile, which differs from the order
        /// of the properties above.
        /// </summary>
        public BusinessInformationProvider(
            CurrencyProvider currencyProvider,
            TaxProvider taxProvider,
            CompanyProfileProvider companyProfileProviderProvider)
        {
            Currency = currencyProvider;
            Tax = taxProvider;
            CompanyProfile = companyProfileProviderProvider;
        }
    }
}
