/*
 * Rewrites the display addresses of data points into native form in two passes. The first pass
 * classifies each address through one AddressInfoProvider. It collects valid placeholder
 * definitions by their lower-cased, trimmed name and valid queries by their position. The second
 * pass swaps each query's references to known placeholders for their normalized addresses in curly
 * brackets, then stores the result back at the query's index. All other addresses are returned
 * unchanged, so the output keeps the input's length and order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public class DataPointAddressConverter : IDataPointAddressConverter
    {
        public IEnumerable<string> GetConvertedNativeAddressesOrNull(IEnumerable<AddressConverterDataPointDescription> dataPoints, IEnumerable<OnlineNamedParameter> adapterParameters)
        {
            if (dataPoints == null)
            {
                throw new ArgumentNullException(nameof(dataPoints));
            }

            var dataPointAddresses = dataPoints.Select(a => a.DisplayAddress).ToArray();


            var placeHolders = new Dictionary<string, PlaceHolderAddressInfo>();
            var queryAddressInfos = new Dictionary<int, QueryAddressInfo>();

            var addressInfoProvider = new AddressInfoProvider();

            // A failure on one address is swallowed so the remaining addresses are still
            // processed. For example, a second placeholder with an already collected name makes
            // Add throw and is skipped, and the first definition is kept.
            for (int i = 0; i < dataPointAddresses.Length; i++)
            {
                try
                {
                    var dataPointAddress = dataPointAddresses[i];
                    var addressInfo = addressInfoProvider.GetAddressInfo(dataPointAddress);

                    if (addressInfo == null || !addressInfo.IsValid)
                    {
                        continue;
                    }

                    var placeHolderAddressInfo = addressInfo as PlaceHolderAddressInfo;
                    if (placeHolderAddressInfo != null)
                    {
                        if (placeHolderAddressInfo.IsValid)
                        {
                            string placeHolderName =
                                placeHolderAddressInfo.PlaceHolderName.ToLowerInvariant().Trim();

                            placeHolders.Add(placeHolderName, placeHolderAddressInfo);
                        }
                    }
                    else
                    {
                        var queryAddressInfo = (QueryAddressInfo)addressInfo;
                        queryAddressInfos.Add(i, queryAddressInfo);
                    }
                }
                catch (Exception)
                {
                }
            }

            foreach (var queryAddressInfo in queryAddressInfos)
            {
                var query = queryAddressInfo.Value;
                var index = queryAddressInfo.Key;
                string queryWithAddressesInCurlyBrackets;

                try
                {
                    // If the conversion throws or returns an empty result, the original display
                    // address stays in place.
                    queryWithAddressesInCurlyBrackets = GetNativeQueryAddress(query, placeHolders);
                }
                catch (Exception)
                {
                    queryWithAddressesInCurlyBrackets = null;
                }

                if (!string.IsNullOrEmpty(queryWithAddressesInCurlyBrackets))
                {
                    dataPointAddresses[index] = queryWithAddressesInCurlyBrackets;
                }
            }

            return dataPointAddresses;
        }

        /// <summary>
        /// Each reference name loses its first and last character and is then lower-cased and
        /// trimmed before the lookup. A reference of n characters is therefore matched on its inner
        /// n-2 characters. Known references become "{" + normalized address + "}", unknown ones
        /// stay as written, and empty ones become "". The list keeps the order of PlaceHolderNames.
        /// </summary>
        private string GetNativeQueryAddress(QueryAddressInfo queryAddressInfo, Dictionary<string, PlaceHolderAddressInfo> placeHolders)
        {
            var newPlaceHolderNames = new List<string>();
            foreach (var placeHolderName in queryAddressInfo.PlaceHolderNames)
            {
                string newPlaceHolderName = "";
                if (!string.IsNullOrEmpty(placeHolderName))
                {
                    // remove prefix and postfix
                    string normalizedPlaceHolderName =  placeHolderName.Substring(1, placeHolderName.Length - 2).ToLowerInvariant().Trim();

                    PlaceHolderAddressInfo placeHolderDescription;
                    var added = placeHolders.TryGetValue(normalizedPlaceHolderName, out placeHolderDescription);
                    if (added)
                    {
                        newPlaceHolderName = "{" + placeHolderDescription.NormalizedAddress + "}";
                    }
                    else
                    {
                        newPlaceHolderName = placeHolderName;
                    }
                }

                newPlaceHolderNames.Add(newPlaceHolderName);
            }

            return queryAddressInfo.GetReplacedSqlString(newPlaceHolderNames, false);
        }
        #region Not supported

        /// <summary>
        /// Only the display-to-native direction is implemented; this direction always throws.
        /// </summary>
        public IEnumerable<string> ConvertToDisplayAddresses(IEnumerable<string> nativeAddresses)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
