/*
 * Wraps a placeholder data point address. The constructor hands the raw text to
 * PlaceHolderAddressInterpreter, keeps the resulting description and exposes its fields. For a
 * valid description it also builds a canonical address string, which PlaceHolderValueStorage uses
 * as its key. Static helpers recognise the built-in current-user system placeholder and report its
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public class PlaceHolderAddressInfo : AddressInfo
    {
        /// <summary>
        /// The lookup compares trimmed, lower-case text, so every entry here must be lower case;
        /// CurrentUserPlaceHolderName already is.
        /// </summary>
        private static readonly string[] m_SystemPlaceHolderNames = new[] { CurrentUserPlaceHolderName };
        public const string CurrentUserPlaceHolderName = "system:currentuser";

        /// <summary>
        /// Returns false for null or empty text; otherwise " System:CurrentUser " matches after
        /// trimming and lower-casing.
        /// </summary>
        public static bool IsSystemPlaceHolder(string placeHolderName)
        {
            if (string.IsNullOrEmpty(placeHolderName)) { return false; }
            return m_SystemPlaceHolderNames.Contains(placeHolderName.Trim().ToLowerInvariant());
        }

        /// <summary>
        /// Only the current-user placeholder is known, and it is typed as string. Any other name
        /// throws NotSupportedException, and null throws as soon as Trim is called on it.
        /// </summary>
        public static Type GetSystemPlaceHolderType(string placeHolderName)
        {
            if (placeHolderName.Trim().ToLowerInvariant() == CurrentUserPlaceHolderName)
            {
                return typeof(string);
            }
            throw new NotSupportedException();
        }

        public IEnumerable<string> SystemPlaceHolderNames { get { return m_SystemPlaceHolderNames; } }

        /// <summary>
        /// Null when the description is invalid, because the constructor returns before building
        /// it.
        /// </summary>
        public string NormalizedAddress { get; }

        public string DefaultValue { get { return Description.DefaultValue; } }

        public PlaceHolderDataType DataType { get { return Description.DataType; } }

        public string PlaceHolderName { get { return Description.PlaceholderName; } }

        public WildcardType WildcardType { get { return Description.WildcardType; } }

        public override bool IsValid
        {
            get { return Description.IsValid; }
        }

        public PlaceholderDescription Description { get; }

        /// <summary>
        /// Description is set even when parsing fails, so callers can read ResultType and
        /// ErrorTextParameter; IsValid mirrors it.
        /// </summary>
        public PlaceHolderAddressInfo(string address) : base(address, AddressType.PlaceholderAddress)
        {
            var desc = PlaceHolderAddressInterpreter.GetPlaceholderDescription(address);
            Description = desc;
            if (!desc.IsValid) { return; }
            var normalizedAddress = BuildAddressString(desc, true);
            NormalizedAddress = normalizedAddress;
        }

        /// <summary>
        /// Joins the parts name=..., defaultvalue=... and datatype=... with the separator plus a
        /// space, and appends wildcardtype only when a wildcard is set. The name is always trimmed
        /// and is lower-cased only with normalize, so " Foo " with default "abc" and type String
        /// gives "name=foo; defaultvalue=abc; datatype=String". The default value is written
        /// unchanged. Returns null for a missing or invalid description or a null name.
        /// </summary>
        public static string BuildAddressString(PlaceholderDescription description, bool normalize)
        {
            if (description == null || !description.IsValid || description.PlaceholderName == null)
            {
                return null;
            }
            var builder = new StringBuilder();
            var placeholderName = description.PlaceholderName.Trim();
            if (normalize)
            {
                placeholderName = placeholderName.ToLowerInvariant();
            }
            builder.Append(BuildAddressPart(PlaceHolderAddressInterpreter.ParameterNamePart, placeholderName));
            builder.Append($"{PlaceHolderAddressInterpreter.ParameterAddressPartSeparator} ");
            builder.Append(BuildAddressPart(PlaceHolderAddressInterpreter.ParameterDefaultValuePart, description.DefaultValue));
            var dataType = description.DataType;
            builder.Append($"{PlaceHolderAddressInterpreter.ParameterAddressPartSeparator} ");
            builder.Append(BuildAddressPart(PlaceHolderAddressInterpreter.ParameterDataTypePart, dataType.ToString()));
            if (description.WildcardType != WildcardType.None)
            {
                var wildcardType = description.WildcardType;
                builder.Append($"{PlaceHolderAddressInterpreter.ParameterAddressPartSeparator} ");
                builder.Append(BuildAddressPart(PlaceHolderAddressInterpreter.ParameterWildcardTypePart, wildcardType.ToString()));
            }
            return builder.ToString();
        }
        private static string BuildAddressPart(string name, string value)
        {
            return $"{name}{PlaceHolderAddressInterpreter.ParameterAddressPartNameValueSeparator}{value}";
        }
    }
}
