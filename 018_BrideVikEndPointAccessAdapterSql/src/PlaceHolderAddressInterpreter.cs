/*
 * Parses placeholder addresses made of semicolon-separated name=value parts into a
 * PlaceholderDescription, and classifies data point addresses as read query, command or
 * placeholder. Parsing fills the description part by part and stops at the first fatal problem,
 * recording a matching ResultType. After that it checks that a name exists, that a wildcard is
 * combined only with the string type, and that the default value converts to the chosen type. The
 * character table for name checks is built once, in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public static class PlaceHolderAddressInterpreter
    {
        #region Public Members
        /// <summary>
        /// PlaceHolderAddressInfo.BuildAddressString uses these part names and separators too.
        /// Changing them changes the normalized addresses that act as storage keys, so persisted
        /// values saved under the old keys would no longer match.
        /// </summary>
        public const char ParameterAddressPartSeparator = ';';
        public const char ParameterAddressPartNameValueSeparator = '=';
        public const string ParameterDefaultValuePart = "defaultvalue";
        public const string ParameterNamePart = "name";
        public const string ParameterDataTypePart = "datatype";
        public const string ParameterWildcardTypePart = "wildcardtype";

        /// <summary>
        /// These prefixes mark an address as a read query or a command without a SQL verb at the
        /// start; they are matched without a trailing space.
        /// </summary>
        public const string SqlQueryPrefix = "query";
        public const string SqlCommandPrefix = "command";
        #endregion

        /// <summary>
        /// Any of these characters in a placeholder name rejects the name. The list also holds the
        /// platform's invalid file name characters, which differ between operating systems.
        /// </summary>
        private static readonly List<char> m_InvalidParameterNameCharacters;

        static PlaceHolderAddressInterpreter()
        {
            m_InvalidParameterNameCharacters = new List<char>();

            //The characters { } and = are already used as escape and delimiter
            m_InvalidParameterNameCharacters.Add(' ');
            m_InvalidParameterNameCharacters.Add('{');
            m_InvalidParameterNameCharacters.Add('}');
            m_InvalidParameterNameCharacters.Add('=');
            m_InvalidParameterNameCharacters.Add(';');
            m_InvalidParameterNameCharacters.Add('@');
            m_InvalidParameterNameCharacters.Add('|');
            m_InvalidParameterNameCharacters.Add(',');
            //Add anything that is not working as file... should we don't want to do something funny with the file system
            m_InvalidParameterNameCharacters.AddRange(System.IO.Path.GetInvalidFileNameChars());

        }

        /// <summary>
        /// Starts with DataType Invalid, no wildcard and Succeeded, then walks the parts in order;
        /// a later part with the same name overwrites an earlier one. For example, "name=Id;
        /// datatype=String; defaultvalue= x " yields name Id, type String and default " x ",
        /// because only the default value keeps its surrounding spaces.
        /// </summary>
        public static PlaceholderDescription GetPlaceholderDescription(string dataPointAddress)
        {
            var placeholderDescription = new PlaceholderDescription();

            placeholderDescription.DataType = PlaceHolderDataType.Invalid;
            placeholderDescription.WildcardType = WildcardType.None;
            placeholderDescription.ResultType = PlaceholderAddressResultType.Succeeded;

            var splittedParts = EscapeUtilities.SplitUnescaped(dataPointAddress, ParameterAddressPartSeparator).ToArray();

            foreach (var splittedPart in splittedParts)
            {
                string parameterText;
                string valueText;

                // A part that cannot be read as a name and a value ends parsing with
                // InvalidProperty below.
                if (EscapeUtilities.GetUnescapedNameValuePair(splittedPart, ParameterAddressPartNameValueSeparator, out parameterText, out valueText))
                {
                    // A missing value is treated as empty text, so the Trim calls below always
                    // have a string.
                    if (string.IsNullOrEmpty(valueText)) { valueText = ""; }
                    parameterText = parameterText.Trim().ToLowerInvariant();

                    // The default value is stored before trimming, so its leading and trailing
                    // spaces survive.
                    if (parameterText == ParameterDefaultValuePart)
                    {
                        placeholderDescription.DefaultValue = valueText;
                        continue;
                    }
                    valueText = valueText.Trim();
                    if (parameterText == ParameterNamePart)
                    {
                        if (string.IsNullOrEmpty(valueText))
                        {
                            placeholderDescription.ResultType = PlaceholderAddressResultType.PlaceHolderNameMissing;
                            return placeholderDescription;
                        }
                        // Returns the first offending character in table order; it is kept in
                        // ErrorTextParameter for the message.
                        var check = HasInvalidParameterNameCharacter(valueText);
                        if (check != null)
                        {
                            placeholderDescription.ResultType = PlaceholderAddressResultType.InvalidPlaceHolderNameCharacters;
                            placeholderDescription.ErrorTextParameter = check.Value;
                            return placeholderDescription;
                        }
                        placeholderDescription.PlaceholderName = valueText;
                        continue;
                    }
                    if (parameterText == ParameterDataTypePart)
                    {
                        // Parsing is case-insensitive through Enum.TryParse, which also accepts
                        // numeric text.
                        placeholderDescription.DataType = GetPlaceholderDataType(valueText);
                        if (placeholderDescription.DataType == PlaceHolderDataType.Invalid)
                        {
                            placeholderDescription.ResultType = PlaceholderAddressResultType.InvalidDataType;
                            return placeholderDescription;
                        }
                        continue;
                    }
                    if (parameterText.ToLowerInvariant() == ParameterWildcardTypePart)
                    {
                        // Unlike the other checks, an unknown wildcard only sets InvalidWildcard
                        // and goes on reading the remaining parts.
                        placeholderDescription.WildcardType = GetWildcardType(valueText);
                        if (placeholderDescription.WildcardType == WildcardType.Invalid)
                        {
                            placeholderDescription.ResultType = PlaceholderAddressResultType.InvalidWildcard;
                        }
                        continue;
                    }
                    // Any part name other than the four known ones is rejected.
                    placeholderDescription.ResultType = PlaceholderAddressResultType.InvalidProperty;
                    return placeholderDescription;
                }
                placeholderDescription.ResultType = PlaceholderAddressResultType.InvalidProperty;
                return placeholderDescription;
            }
            // An address with no usable name part fails here, even when every part in the loop was
            // accepted.
            if (string.IsNullOrEmpty(placeholderDescription.PlaceholderName))
            {
                placeholderDescription.ResultType = PlaceholderAddressResultType.PlaceHolderNameMissing;
                return placeholderDescription;
            }
            //Check combinations
            if (placeholderDescription.DataType != PlaceHolderDataType.Invalid &&
                placeholderDescription.WildcardType != WildcardType.Invalid &&
                placeholderDescription.WildcardType != WildcardType.None &&
                placeholderDescription.DataType != PlaceHolderDataType.String)
            {
                // A real wildcard, meaning neither None nor Invalid, is accepted only with the
                // String data type; every other known type is rejected.
                placeholderDescription.ResultType = PlaceholderAddressResultType.WildcardOnlyAllowedForStrings;
                return placeholderDescription;
            }

            try
            {
                //Default value can be converted?
                var type = SqlAdapterUtilities.GetType(placeholderDescription.DataType);
                // The conversion is only a test and its result is discarded. Any exception,
                // whether from looking up the type or from converting, marks the description
                // CannotConvertDefaultValueToDataType.
                SqlAdapterUtilities.GetCommandParameterValue(placeholderDescription.DefaultValue, type, placeholderDescription.WildcardType);
            }
            catch (Exception)
            {
                placeholderDescription.ResultType = PlaceholderAddressResultType.CannotConvertDefaultValueToDataType;
                return placeholderDescription;
            }
            return placeholderDescription;
        }

        /// <summary>
        /// Lists the statement verbs and prefixes that GetDataPointAddressType recognises.
        /// </summary>
        public static IEnumerable<string> AllowedSqlStatementTypes { get { return new[] { "select", SqlQueryPrefix, "insert", "delete", "update", SqlCommandPrefix }; } }

        /// <summary>
        /// Matches on the lower-cased text. A leading select or query means a read, and a leading
        /// insert, update, delete or command means a command; anything else counts as a placeholder
        /// address. The SQL verbs need a following space, so "selectx" is a placeholder while
        /// "queryx" is a read query. A null address throws at ToLowerInvariant.
        /// </summary>
        public static DataPointAddressType GetDataPointAddressType(string dataPointAddress)
        {
            dataPointAddress = dataPointAddress.ToLowerInvariant();

            if (dataPointAddress.StartsWith("select ", StringComparison.InvariantCultureIgnoreCase) ||
                dataPointAddress.StartsWith(SqlQueryPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return DataPointAddressType.SqlReadQuery;
            }
            if (dataPointAddress.StartsWith("insert ", StringComparison.InvariantCultureIgnoreCase) ||
                dataPointAddress.StartsWith("update ", StringComparison.InvariantCultureIgnoreCase) ||
                dataPointAddress.StartsWith("delete ", StringComparison.InvariantCultureIgnoreCase) ||
                dataPointAddress.StartsWith(SqlCommandPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return DataPointAddressType.SqlCommandQuery;
            }
            return DataPointAddressType.Placeholder;
        }

        /// <summary>
        /// Returns Invalid instead of throwing when the text names no member; matching ignores
        /// case.
        /// </summary>
        private static PlaceHolderDataType GetPlaceholderDataType(string datatype)
        {
            PlaceHolderDataType result;
            if (!Enum.TryParse(datatype, true, out result))
            {
                return PlaceHolderDataType.Invalid;
            }
            return result;
        }

        private static char? HasInvalidParameterNameCharacter(string placeholderNameValue)
        {
            foreach (var invalidParameterNameCharacter in m_InvalidParameterNameCharacters)
            {
                if (placeholderNameValue.Contains(invalidParameterNameCharacter))
                {
                    return invalidParameterNameCharacter;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps unparsable text to WildcardType.Invalid so the caller can report InvalidWildcard.
        /// </summary>
        private static WildcardType GetWildcardType(string wildcardTypeString)
        {
            WildcardType result;
            if (!Enum.TryParse(wildcardTypeString, true, out result))
            {
                result = WildcardType.Invalid;
            }
            return result;
        }
    }

    /// <summary>
    /// Filled by GetPlaceholderDescription. When ResultType is not Succeeded, the other fields hold
    /// whatever was parsed before the failure.
    /// </summary>
    public class PlaceholderDescription
    {
        public PlaceholderAddressResultType ResultType { get; set; }
        public string PlaceholderName { get; set; }
        public string DefaultValue { get; set; }
        public PlaceHolderDataType DataType { get; set; }
        public WildcardType WildcardType { get; set; }
        /// <summary>
        /// Set only for InvalidPlaceHolderNameCharacters, where it holds the rejected character.
        /// </summary>
        public object ErrorTextParameter { get; set; }

        public bool IsValid { get { return ResultType == PlaceholderAddressResultType.Succeeded; } }
    }
}
