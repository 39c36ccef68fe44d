/*
 * Turns a parsed query address into a SqlStatement. Each placeholder in the query gets a value,
 * either from the system placeholder values for the given username or from its own address info
 * and the value storage. That value is then either escaped and written into the SQL text, or
 * replaced by a generated parameter name with a matching GenericCommandParameter. The
 * CommandParameterInfo given to the constructor picks the parameter style, and a leading query or
 * command keyword is stripped from the final text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public sealed class SqlStatementBuilder
    {
        private readonly AddressInfoProvider m_AddressInfoProvider;
        private readonly PlaceHolderValueStorage m_PlaceValueHolderStorage;
        private readonly CommandParameterInfo m_CommandParameterInfo;

        /// <summary>
        /// commandParameterInfo is dereferenced on every CreateSqlStatement call, so it has to be
        /// set.
        /// </summary>
        public SqlStatementBuilder(AddressInfoProvider addressInfoProvider, PlaceHolderValueStorage placeValueHolderStorage, CommandParameterInfo commandParameterInfo)
        {
            if (addressInfoProvider == null)
                throw new ArgumentNullException(nameof(addressInfoProvider));
            if (placeValueHolderStorage == null)
                throw new ArgumentNullException(nameof(placeValueHolderStorage));

            m_AddressInfoProvider = addressInfoProvider;
            m_PlaceValueHolderStorage = placeValueHolderStorage;
            m_CommandParameterInfo = commandParameterInfo;
        }

        /// <summary>
        /// Placeholder strings are collected in the order of queryAddressInfo.PlaceHolderNames and
        /// passed to GetReplacedSqlString in that order, so the nth entry belongs to the nth
        /// placeholder name.
        /// </summary>
        public SqlStatement CreateSqlStatement(QueryAddressInfo queryAddressInfo, string username)
        {
            List<string> placeHolderStringList = new List<string>();    //This is the values that the place holders will be replace with in the final query string.

            // Stays null when parameters are disabled, which gives the returned statement a null
            // parameter array.
            List<GenericCommandParameter> genericCommandParameterList = null;
            if (m_CommandParameterInfo.Type != CommandParameterInfoType.Disabled)
                genericCommandParameterList = new List<GenericCommandParameter>();

            foreach (string placeHolderName in queryAddressInfo.PlaceHolderNames)
            {
                string placeHolderNameWithoutBrackets = placeHolderName;
                // Every brace is removed, so "{Temperature}" becomes "Temperature" before the
                // lookup.
                placeHolderNameWithoutBrackets = placeHolderNameWithoutBrackets.Replace("{", "").Replace("}", "");

                bool isSystemPlaceHolder = PlaceHolderAddressInfo.IsSystemPlaceHolder(placeHolderNameWithoutBrackets);

                string strPlaceHolderString;
                Type placeHolderType;
                string placeHolderValue;
                var wildcardType = WildcardType.None;
                if (isSystemPlaceHolder)
                {
                    // System placeholders take their value from the static storage for this
                    // username and never carry a wildcard.
                    placeHolderValue = PlaceHolderValueStorage.GetSystemPlaceHolderValue(placeHolderNameWithoutBrackets, username).Value;
                    placeHolderType = PlaceHolderAddressInfo.GetSystemPlaceHolderType(placeHolderNameWithoutBrackets);
                }
                else
                {
                    // The cast throws InvalidCastException if the provider returns address info of
                    // another type for this name.
                    var phai = (PlaceHolderAddressInfo) m_AddressInfoProvider.GetAddressInfo(placeHolderNameWithoutBrackets);
                    placeHolderValue = GetPlaceHolderValue(phai, username);
                    // Builds a type name from the data type; for example, Int32 gives
                    // System.Int32. Type.GetType returns null when no such type exists.
                    placeHolderType = Type.GetType("System." + phai.DataType);
                    wildcardType = phai.WildcardType;
                }
                
                if (m_CommandParameterInfo.Type == CommandParameterInfoType.Disabled)
                {
                    // A null or empty value is left as it is and goes into the list unchanged.
                    if (!string.IsNullOrEmpty(placeHolderValue))
                        placeHolderValue = EscapeUtilities.Escape(placeHolderValue, '\''); // Invalid indata could be "m' OR '0'='0" in order to retrieve everything in a table. 
                    
                    strPlaceHolderString = placeHolderValue;
                }
                else
                {
                    // The current list count numbers the parameters 0, 1, 2 in placeholder order,
                    // so the name added below and the text written into the SQL stay paired.
                    GetCommandParameterName(genericCommandParameterList.Count, out strPlaceHolderString, out var paramName);
                    object value;
                    // A value that cannot be converted to the placeholder type does not fail the
                    // statement; the parameter is added with a null value instead.
                    try
                    {
                        value = SqlAdapterUtilities.GetCommandParameterValue(placeHolderValue, placeHolderType, wildcardType);
                    }
                    catch (Exception)
                    {
                        value = null;
                    }
                    var newParameter = new GenericCommandParameter(paramName, value);
                    genericCommandParameterList.Add(newParameter);
                }
                placeHolderStringList.Add(strPlaceHolderString);
            }

            string sqlString;
            // Any failure while substituting makes the whole call return null rather than a
            // partial statement.
            try
            {
                sqlString = queryAddressInfo.GetReplacedSqlString(placeHolderStringList, true);
            }
            catch (Exception)
            {
                return null;
            }
            
            // A read query may begin with the word query and a command with the word command; that
            // word is removed, so "query SELECT * FROM T" becomes "SELECT * FROM T".
            if (queryAddressInfo.QueryType == QueryType.Read)
                sqlString = GetSqlStringWithoutSqlPrefix(sqlString, "query");
            
            if (queryAddressInfo.QueryType == QueryType.Command)
                sqlString = GetSqlStringWithoutSqlPrefix(sqlString, "command");
            
            return new SqlStatement(sqlString, genericCommandParameterList?.ToArray());
        }

        /// <summary>
        /// The match ignores case and the rest is trimmed, so "QUERY  select 1" becomes "select 1";
        /// text without the prefix comes back unchanged.
        /// </summary>
        private static string GetSqlStringWithoutSqlPrefix(string sqlString, string prefix)
        {
            if (sqlString.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                sqlString = sqlString.Substring(prefix.Length).Trim();
            return sqlString;
        }

        void GetCommandParameterName(int count, out string placeHolderName, out string parameterName)
        {
            if (m_CommandParameterInfo.Type == CommandParameterInfoType.PlaceHolderWithSingleSymbol)
            {
                placeHolderName = m_CommandParameterInfo.Symbol;
                parameterName = "@Param" + count.ToString(CultureInfo.InvariantCulture);
            }
            else if (m_CommandParameterInfo.Type == CommandParameterInfoType.PlaceHolderWithStartSymbolAndName)
            {
                var symbol = m_CommandParameterInfo.Symbol ?? string.Empty;
                parameterName = symbol + "Param" + count.ToString(CultureInfo.InvariantCulture);
                placeHolderName = parameterName;
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null both when the info is not a placeholder address and when the storage lookup
        /// does not succeed, so the caller sees these cases the same as a stored null value.
        /// </summary>
        string GetPlaceHolderValue(PlaceHolderAddressInfo placeHolderAddressInfo, string username)
        {
            if (placeHolderAddressInfo.AddressType != AddressType.PlaceholderAddress)
                return null;

            PlaceHolderValue placeHolderValue = m_PlaceValueHolderStorage.GetPlaceHolderValue(placeHolderAddressInfo, username);

            if (!placeHolderValue.IsSucceeded)
                return null;

            return placeHolderValue.Value;
        }
    }
}
