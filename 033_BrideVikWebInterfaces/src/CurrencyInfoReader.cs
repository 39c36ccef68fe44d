/*
 * Parses a currency XML file into CurrencyInfo objects, one for each Currency child of the root.
 * Short names are upper-cased. The optional comma-separated country list is split, trimmed and
 * lower-cased, which is the case CurrencyProvider uses for its lookups. Factors are parsed with
 * the invariant culture, so a decimal point is expected whatever the machine's locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
namespace BrideVik.Web.Interfaces
{
    internal static class CurrencyInfoReader
    {
        public static IEnumerable<CurrencyInfo> ReadCurrencies(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            try
            {
                var currencyInfos = new List<CurrencyInfo>();
                var doc = XDocument.Load(filePath);
                if (doc.Root != null)
                {
                    foreach (var currencyElement in doc.Root.Elements())
                    {
                        // Any failure here, such as this exception, a missing shortName, longName
                        // or factor attribute, or an unparsable factor, falls to the catch. The
                        // catch discards every currency read so far and returns an empty array.
                        if (currencyElement.Name != "Currency") throw new NotSupportedException();

                        string shortName = currencyElement.Attribute("shortName").Value.ToUpperInvariant();
                        string longName = currencyElement.Attribute("longName").Value;
                        // The countries and comment attributes are optional. A missing countries
                        // attribute gives an empty list, which CurrencyProvider treats as the
                        // fallback currency.
                        string countries = currencyElement.Attribute("countries")?.Value;
                        string factor = currencyElement.Attribute("factor").Value;
                        string comment = currencyElement.Attribute("comment")?.Value;

                        var countryList = GetCountriesList(countries);

                        float factorValue = float.Parse(factor, CultureInfo.InvariantCulture);
                        var currencyInfo = new CurrencyInfo()
                        {
                            ShortName = shortName,
                            LongName = longName,
                            Countries = countryList,
                            Comment = comment,
                            Factor = factorValue
                        };
                        currencyInfos.Add(currencyInfo);                    
                    }
                }

                return currencyInfos;
            }
            catch (Exception ex)
            {
                Debug.Fail($"{nameof(filePath)}: {filePath}; {ex}");
                // We have no config files, e.g. in a mega-rest+swagger-project! Use defaults
                return new CurrencyInfo[0];
            }
        }

        private static IEnumerable<string> GetCountriesList(string countries)
        {
            if (string.IsNullOrEmpty(countries))
            {
                return Enumerable.Empty<string>();
            }
            // Example: the value CH, Li becomes ch and li.
            return countries.Split(',').Select(x => x.Trim().ToLowerInvariant()).ToList();
        }
    }        
}
