/*
 * Maps country codes to currencies and converts base amounts with per-currency factors. The
 * constructor indexes each currency under its lower-cased countries. It keeps a currency that has
 * no countries as the fallback for unknown codes. Lookups lower-case the country or upper-case the
 * currency, so callers may pass either case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace BrideVik.Web.Interfaces
{
    public sealed class CurrencyProvider
    {
        public const string CurrenciesFileName = "Currencies.xml";

        private readonly List<CurrencyInfo> m_CurrencyInfos;
        private readonly Dictionary<string, CurrencyInfo> m_CountryCurrencies;
        private readonly string m_FallbackCurrency;

        public CurrencyProvider(string filePath)
            : this(CurrencyInfoReader.ReadCurrencies(filePath))
        {
        }

        public CurrencyProvider(IEnumerable<CurrencyInfo> currencyInfos)
        {
            var nonNullList = currencyInfos?.ToList();
            if (nonNullList == null)
            {
                throw new ArgumentNullException(nameof(currencyInfos));
            }
            m_CurrencyInfos = nonNullList;
            m_CountryCurrencies = new Dictionary<string, CurrencyInfo>();
            foreach (var currencyInfo in m_CurrencyInfos)
            {
                if (currencyInfo.Countries == null || !currencyInfo.Countries.Any())
                {
                    // If several currencies have no countries, the last one wins; if none does,
                    // unknown countries get null.
                    m_FallbackCurrency = currencyInfo.ShortName;
                }
                else
                {
                    foreach (var country in currencyInfo.Countries)
                    {
                        // Dictionary.Add throws if two currencies list the same country, so the
                        // constructor fails in that case.
                        m_CountryCurrencies.Add(country.ToLowerInvariant(), currencyInfo);
                    }
                }
            }
        }

        public string GetCurrencyByCountry(string twoLetterCountryCode)
        {
            if (m_CountryCurrencies.TryGetValue(twoLetterCountryCode.ToLowerInvariant(), out var currencyInfo))
            {
                return currencyInfo.ShortName;            
            }
            return m_FallbackCurrency;
        }

        public IEnumerable<WebCurrencyDescription> GetAllCurrenyDescriptions()
        {
            // Both getters return fresh arrays, so callers cannot change the internal list.
            return m_CurrencyInfos.Select(a => new WebCurrencyDescription(a.ShortName, a.LongName)).ToArray();
        }

        public IEnumerable<CurrencyInfo> GetAllCurrenyInfos()
        {
            return m_CurrencyInfos.ToArray();
        }

        public float GetCurrencyFactor(string currency)
        {
            // First throws InvalidOperationException when no currency has this short name.
            return m_CurrencyInfos.First(a => a.ShortName == currency.ToUpperInvariant()).Factor;
        }

        public float ConvertBaseValue(string targetCurrency, float baseValueInCHF)
        {
            float targetFactor = GetCurrencyFactor(targetCurrency);
            // Example: a base of 10 with a factor of 1.0837 gives 10.837, which is rounded to
            // 10.84.
            return (float)Math.Round(baseValueInCHF * targetFactor, 2);
        }
    }
}
