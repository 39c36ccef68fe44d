/*
 * Parses a tax rule XML file into TaxRuleInfo objects, one for each TaxRule child of the root, for
 * TaxProvider to index. Each rule has a start time, an optional comma-separated country list that
 * is lower-cased and trimmed, a percentage and an optional comment. Numbers and dates are parsed
 * with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
namespace BrideVik.Web.Interfaces
{
    public static class TaxRuleInfoReader
    {
        public static IEnumerable<TaxRuleInfo> ReadTaxRuleInfos(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));

            try
            {
                var taxRuleInfos = new List<TaxRuleInfo>();
                var doc = XDocument.Load(filePath);
                if (doc.Root != null)
                {
                    foreach (var taxRuleElement in doc.Root.Elements())
                    {
                        // Any failure, such as this exception, a missing validFromUtc or
                        // taxInPercentage attribute, or an unparsable value, drops every rule read
                        // so far and returns an empty array.
                        if (taxRuleElement.Name != "TaxRule") throw new NotSupportedException();

                        string validFromUtc = taxRuleElement.Attribute("validFromUtc").Value;
                        string countries = taxRuleElement.Attribute("countries")?.Value;
                        string taxInPercentage = taxRuleElement.Attribute("taxInPercentage").Value;
                        string comment = taxRuleElement.Attribute("comment")?.Value;

                        // A rule without countries gets an empty list, so it applies to no country
                        // in TaxProvider.
                        var countryList = GetCountriesList(countries);

                        float taxFloatValue = float.Parse(taxInPercentage, CultureInfo.InvariantCulture);
                        var validFromDateTime = DateTime.Parse(validFromUtc, CultureInfo.InvariantCulture);
                        // SpecifyKind only relabels the parsed value as UTC without shifting it,
                        // so a time written without an offset is taken as UTC exactly as written.
                        validFromDateTime = DateTime.SpecifyKind(validFromDateTime, DateTimeKind.Utc);

                        var taxRuleInfo = new TaxRuleInfo()
                        {
                            ValidFromUtc = validFromDateTime,
                            Countries = countryList,
                            Comment = comment,
                            TaxInPercentage = taxFloatValue
                        };
                        taxRuleInfos.Add(taxRuleInfo);
                    }
                }

                return taxRuleInfos;
            }
            catch (Exception ex)
            {
                Debug.Fail($"{nameof(filePath)}: {filePath}; {ex}");
                // We have no config files, e.g. in a mega-rest+swagger-project! Use defaults
                return new TaxRuleInfo[0];
            }
        }

        private static IEnumerable<string> GetCountriesList(string countries)
        {
            if (string.IsNullOrEmpty(countries))
            {
                return Enumerable.Empty<string>();
            }
            // Example: the value de, AT becomes de and at.
            return countries.Split(',').Select(x => x.Trim().ToLowerInvariant()).ToList();
        }
    }
}
