/*
 * Describes a SQL data point address. SqlPlaceHolderExpression parses the raw text for
 * placeholders, the caller's address type decides between read and command, and the outcome is
 * reported through QueryAddressResultType.
 */
using System.Collections.Generic;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public class QueryAddressInfo : AddressInfo
    {
        private readonly SqlPlaceHolderExpression m_SqlPlaceHolderExpression;

        public QueryAddressResultType QueryAddressResultType { get; }

        public QueryType QueryType { get; }

        public override bool IsValid { get { return QueryAddressResultType == QueryAddressResultType.Succeded; } }

        /// <summary>
        /// For empty text no expression is created and ParsingError is final. Otherwise the address
        /// type check runs even after a parsing error, so an unsupported type reports
        /// InvalidDatapointAddressType instead, and QueryType keeps its default.
        /// </summary>
        public QueryAddressInfo(string rawAddress, DataPointAddressType addressType) : base(rawAddress, AddressType.QueryAddress)
        {
            if (string.IsNullOrEmpty(rawAddress))
            {
                QueryAddressResultType = QueryAddressResultType.ParsingError;
                return;
            }
            m_SqlPlaceHolderExpression = new SqlPlaceHolderExpression(rawAddress);
            QueryAddressResultType = QueryAddressResultType.Succeded;
            if (!m_SqlPlaceHolderExpression.IsValid) { QueryAddressResultType = QueryAddressResultType.ParsingError; }

            if (addressType == DataPointAddressType.SqlCommandQuery) { QueryType = QueryType.Command; }
            else if (addressType == DataPointAddressType.SqlReadQuery) { QueryType = QueryType.Read; }
            else { QueryAddressResultType = QueryAddressResultType.InvalidDatapointAddressType; }
        }


        public IEnumerable<string> PlaceHolderNames { get { return m_SqlPlaceHolderExpression.PlaceHolderNames; } }

        /// <summary>
        /// Delegates to the parsed expression, which exists only when the raw address was not
        /// empty.
        /// </summary>
        public string GetReplacedSqlString(IEnumerable<string> placeholderValues, bool unescape = true)
        {
            return m_SqlPlaceHolderExpression.GetReplacedSqlString(placeholderValues, unescape);
        }
    }
}
