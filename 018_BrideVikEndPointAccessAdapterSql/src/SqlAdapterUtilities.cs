/*
 * Converts user-entered placeholder text into typed command parameter values. GetType maps a
 * PlaceHolderDataType member to the System type with the same name, for example Int32 to
 * System.Int32. A name with no matching System type gives null.
 */
using System;
using System.Globalization;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public static class SqlAdapterUtilities
    {
        public static Type GetType(PlaceHolderDataType dataType)
        {
            return Type.GetType(string.Concat("System.", dataType));
        }

        /// <summary>
        /// For strings, LIKE wildcards are added by WildcardType. For example, "ab" gives "%ab" for
        /// Before, "ab%" for After and "%ab%" for BeforeAndAfter. None and Invalid return the text
        /// unchanged, and null becomes "". Other types use Convert.ChangeType with the invariant
        /// culture.
        /// </summary>
        public static object GetCommandParameterValue(string userPlaceHolderValue, Type targetType, WildcardType wildcardType)
        {
            string pattern;

            if (targetType == typeof (string))
            {
                var text = userPlaceHolderValue;

                if (text == null)
                    text = String.Empty;

                switch (wildcardType)
                {
                    case WildcardType.Before:

                        pattern = "%" + text;
                        break;
                    case WildcardType.After:
                        pattern = text + "%";
                        break;
                    case WildcardType.BeforeAndAfter:
                        {
                            pattern = "%" + text + "%";
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                    case WildcardType.None:
                    case WildcardType.Invalid:
                        {
                            return text;
                        }
                }

                return pattern;
            }
            else if (targetType == typeof(bool))
            {
                // Booleans accept only "1" or "0" after trimming; text such as "true" throws
                // InvalidCastException.
                if (userPlaceHolderValue.Trim() == "1")
                    return true;

                if (userPlaceHolderValue.Trim() == "0")
                    return false;

                throw new InvalidCastException();
            }

            return Convert.ChangeType(userPlaceHolderValue, targetType, CultureInfo.InvariantCulture);
        }
    }
}
