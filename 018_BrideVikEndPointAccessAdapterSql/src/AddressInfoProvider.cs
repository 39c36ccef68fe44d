/*
 * Hands out address descriptions, caching them by their raw address text so that repeated lookups
 * of the same address return one shared instance. A null or empty address skips the cache and gets
 * a new query description on every call. Any other address is classified once through
 * PlaceHolderAddressInterpreter and then stored. The cache only grows.
 */
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public sealed class AddressInfoProvider
    {
        private readonly Dictionary<string, AddressInfo> m_AddressInfos;

        public AddressInfoProvider()
        {
            m_AddressInfos = new Dictionary<string, AddressInfo>();
        }

        public AddressInfo GetAddressInfo(string rawAddress)
        {
            // empty string indicates write context
            if (string.IsNullOrEmpty(rawAddress))
            {
                // write contexts should be an sql query address by default
                return new QueryAddressInfo(null, DataPointAddressType.SqlReadQuery);
            }

            // The lock keeps the lookup and the Add together. Without it, two threads missing the
            // same key could both reach Add, and the second Add would throw on the duplicate key.
            lock (this)
            {
                AddressInfo addressInfo = null;
                m_AddressInfos.TryGetValue(rawAddress, out addressInfo);
                if (addressInfo != null)
                {
                    return addressInfo;
                }
                else
                {
                    addressInfo = CreateAddressInfo(rawAddress);
                    m_AddressInfos.Add(rawAddress, addressInfo);

                    return addressInfo;
                }
            }
        }

        /// <summary>
        /// An address classified as Placeholder becomes a PlaceHolderAddressInfo. Every other
        /// classification becomes a QueryAddressInfo that carries the detected type.
        /// </summary>
        private static AddressInfo CreateAddressInfo(string rawAddress)
        {
            var addressType = PlaceHolderAddressInterpreter.GetDataPointAddressType(rawAddress);

            if (addressType == DataPointAddressType.Placeholder)
            {
                return new PlaceHolderAddressInfo(rawAddress);
            }
            else
            {
                return new QueryAddressInfo(rawAddress, addressType);
            }
        }
    }
}
