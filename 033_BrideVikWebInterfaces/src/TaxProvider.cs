/*
 * Looks up the tax percentage for a country at a billing time from a set of dated tax rules. The
 * constructor indexes every rule under each of its countries in lower case. One rule can therefore
 * serve many countries, and one country can have rules from several start times. A lookup picks
 * the most recent rule that had started by the billing time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace BrideVik.Web.Interfaces
{
    public sealed class TaxProvider
    {
        public const string TaxRulesFileName = "TaxRules.xml";

        private readonly List<TaxRuleInfo> m_TaxRuleInfos;

        private readonly Dictionary<string, List<TaxRuleInfo>> m_TaxRulesPerCountry;

        public TaxProvider(string filePath)
            : this(TaxRuleInfoReader.ReadTaxRuleInfos(filePath))
        {
        }

        public TaxProvider(IEnumerable<TaxRuleInfo> taxRuleInfos)
        {
            // A null sequence throws here, and each rule's Countries must be non-null for the loop
            // below.
            m_TaxRuleInfos = taxRuleInfos.ToList();
            m_TaxRulesPerCountry = new Dictionary<string, List<TaxRuleInfo>>();
            foreach (var taxInfo in m_TaxRuleInfos)
            {
                foreach (var country in taxInfo.Countries)
                {
                    var countryLowerCase = country.ToLowerInvariant();
                    if (!m_TaxRulesPerCountry.TryGetValue(countryLowerCase, out var lookup))
                    {
                        lookup = new List<TaxRuleInfo>();
                        m_TaxRulesPerCountry.Add(countryLowerCase, lookup);
                    }
                    lookup.Add(taxInfo);
                }
            }
        }

        public IEnumerable<TaxRuleInfo> GetAllTaxRuleInfos()
        {
            return m_TaxRuleInfos.ToArray();
        }

        public float GetTaxInPercentage(string countryCode, DateTime billingTime)
        {
            countryCode = countryCode.ToLowerInvariant();
            if (m_TaxRulesPerCountry.TryGetValue(countryCode, out var infos))
            {
                // Local and Unspecified times are converted from local time, and Utc values stay
                // as they are.
                var billintTimeUtcValue = billingTime.ToUniversalTime();
                // Example: with rules starting at T1 and a later T2, a billing time between them
                // skips T2 and returns T1's rate. A billing time before T1, or an unknown country,
                // gives 0.
                foreach (var taxInfo in infos.OrderByDescending(a => a.ValidFromUtc))
                {
                    if (taxInfo.ValidFromUtc <= billintTimeUtcValue)
                    {
                        return taxInfo.TaxInPercentage;
                    }
                }
            }
            return 0;
        }
    }
}
