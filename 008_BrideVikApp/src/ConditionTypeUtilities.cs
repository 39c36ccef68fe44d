/*
 * Evaluates whether a reported value satisfies a configured condition, such as equal, in range or
 * any change, given one or two parameter strings. IsConditionMatching is the entry point. Bit
 * tests are handled first regardless of compare type. Otherwise the compare type picks either
 * numeric comparison, where every string is parsed with the invariant culture, or case-insensitive
 * text comparison. The required-parameter helpers say which parameters must parse, and
 * ConditionTypeValueHolder carries the previously seen value so a change can be detected.
 */
using System;
using System.Globalization;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.App
{
    public static class ConditionTypeUtilities
    {
        /// <summary>
        /// Uses the invariant culture with NumberStyles.Any, so "1,000.5" is accepted as 1000.5 and
        /// "(5)" as -5.
        /// </summary>
        public static bool IsNumericParameter(string invariantParameter)
        {
            double resultDouble;
            return double.TryParse(invariantParameter, NumberStyles.Any, CultureInfo.InvariantCulture, out resultDouble);
        }

        /// <summary>
        /// Every condition type except AnyValueChange needs a first parameter, including BitSet,
        /// where it holds the bit index.
        /// </summary>
        public static bool IsParam1Required(ConditionType conditionType)
        {
            return conditionType != ConditionType.AnyValueChange;
        }

        /// <summary>
        /// Only the two range conditions use a second parameter, as the upper bound.
        /// </summary>
        public static bool IsParam2Required(ConditionType condition)
        {
            if ((condition == ConditionType.InRange)
                || (condition == ConditionType.OutOfRange))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for a compare type other than numeric or text. oldValue is read only by
        /// AnyValueChange, and when it is null that condition never matches.
        /// </summary>
        public static bool IsConditionMatching(ConditionType conditionType, ConditionCompareType compareType, string param1String, string param2String, string stringValue, ConditionTypeValueHolder oldValue = null)
        {
            if (conditionType == ConditionType.BitSet)
            {
                return IsBitSet(stringValue, param1String);
            }

            if (compareType == ConditionCompareType.Numeric)
            {
                return IsNumericalConditionMatching(conditionType, param1String, param2String, stringValue, oldValue);
            }

            if (compareType == ConditionCompareType.Text)
            {
                return IsTextualConditionMatching(conditionType, param1String, param2String, stringValue, oldValue);
            }

            return false;
        }

        /// <summary>
        /// Both strings must parse as integers in the invariant culture. A value below zero, a
        /// fraction, a null bit index or any other parse failure is caught and yields false.
        /// </summary>
        private static bool IsBitSet(string stringValue, string bitNumberString)
        {
            if (string.IsNullOrEmpty(stringValue))
            {
                return false;
            }
            try
            {
                var value = ulong.Parse(stringValue, CultureInfo.InvariantCulture);
                var bitIndex = int.Parse(bitNumberString, CultureInfo.InvariantCulture);

                return IsBitSet(value, bitIndex);
            }
            catch (Exception)
            {
            }

            return false;
        }
        /// <summary>
        /// The value must parse or nothing matches. A parameter that fails to parse aborts the
        /// check only when the condition type needs it; otherwise it stays 0 from TryParse and is
        /// not read.
        /// </summary>
        private static bool IsNumericalConditionMatching(ConditionType conditionType, string param1String, string param2String, string stringValue, ConditionTypeValueHolder oldValue = null)
        {
            double value;
            if (!double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }

            double param1;
            if (!double.TryParse(param1String, NumberStyles.Any, CultureInfo.InvariantCulture, out param1) && IsParam1Required(conditionType))
            {
                return false;
            }

            double param2;
            if (!double.TryParse(param2String, NumberStyles.Any, CultureInfo.InvariantCulture, out param2) && IsParam2Required(conditionType))
            {
                return false;
            }

            switch (conditionType)
            {
                case ConditionType.Equal:
                    return value == param1;
                case ConditionType.GreaterThan:
                    return value > param1;
                case ConditionType.GreaterThanOrEqual:
                    return value >= param1;
                case ConditionType.InRange:
                    return value >= param1 && value <= param2;
                case ConditionType.LessThan:
                    return value < param1;
                case ConditionType.LessThanOrEqual:
                    return value <= param1;
                case ConditionType.NotEqual:
                    return value != param1;
                case ConditionType.OutOfRange:
                    // Written as negated comparisons, so a NaN value makes both comparisons false
                    // and the result true: a value of "NaN" counts as out of range, while InRange
                    // rejects it.
                    return !(value >= param1) || !(value <= param2);
                case ConditionType.AnyValueChange:
                    {
                        if (oldValue == null)
                        {
                            return false;
                        }

                        // Compares the raw strings ordinally, not the parsed numbers, so "1.0"
                        // after "1" counts as a change although both parse to 1.
                        if (oldValue.Value != stringValue)
                        {
                            return true;
                        }

                        return false;
                    }
            }

            return false;
        }

        private static bool IsTextualConditionMatching(ConditionType conditionType, string param1, string param2, string value, ConditionTypeValueHolder oldValue = null)
        {
            // Empty strings become null first. String.Compare orders null before any string and
            // treats two nulls as equal, so an empty value equals an empty parameter and is less
            // than any non-empty one.
            param1 = GetCompareStringValue(param1);
            param2 = GetCompareStringValue(param2);
            value = GetCompareStringValue(value);

            switch (conditionType)
            {
                case ConditionType.Equal:
                    // InvariantCultureIgnoreCase makes "ABC" equal to "abc", and ordering follows
                    // invariant culture rules rather than character codes.
                    return String.Compare(value, param1, StringComparison.InvariantCultureIgnoreCase) == 0;
                case ConditionType.GreaterThan:
                    return String.Compare(value, param1, StringComparison.InvariantCultureIgnoreCase) > 0;
                case ConditionType.GreaterThanOrEqual:
                    return String.Compare(value, param1, StringComparison.InvariantCultureIgnoreCase) >= 0;
                case ConditionType.InRange:
                    return String.Compare(value, param1, StringComparison.InvariantCultureIgnoreCase) >= 0 && String.Compare(value, param2, StringComparison.InvariantCultureIgnoreCase) <= 0;
                case ConditionType.LessThan:
                    return String.Compare(value, param1, StringComparison.InvariantCultureIgnoreCase) < 0;
                case ConditionType.LessThanOrEqual:
                    return String.Compare(value, param1, StringComparison.InvariantCultureIgnoreCase) <= 0;
                case ConditionType.NotEqual:
                    return String.Compare(value, param1, StringComparison.InvariantCultureIgnoreCase) != 0;
                case ConditionType.OutOfRange:
                    return String.Compare(value, param1, StringComparison.InvariantCultureIgnoreCase) < 0 || String.Compare(value, param2, StringComparison.InvariantCultureIgnoreCase) > 0;
                case ConditionType.AnyValueChange:
                    {
                        if (oldValue == null)
                        {
                            return false;
                        }

                        // Unlike the numeric branch, this change test ignores case, so "On" after
                        // "ON" is no change.
                        if (String.Compare(value, oldValue.Value, StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            return true;
                        }

                        return false;
                    }
            }

            return false;
        }

        /// <summary>
        /// Maps empty to null so that empty and null inputs compare the same way.
        /// </summary>
        private static string GetCompareStringValue(string param1String)
        {
            if (string.IsNullOrEmpty(param1String))
            {
                return null;
            }

            return param1String;
        }

        /// <summary>
        /// Bit 0 is the least significant: value 5 (binary 101) with index 2 gives true and with
        /// index 1 gives false. The ulong is reinterpreted as long, so bit 63 can still be tested.
        /// </summary>
        private static bool IsBitSet(ulong value, int bitIndex)
        {
            return ((long)value & (1L << bitIndex)) != 0;
        }
    }

    /// <summary>
    /// Wraps the previously observed value. Passing no holder at all makes AnyValueChange report no
    /// match.
    /// </summary>
    public class ConditionTypeValueHolder
    {
        public string Value { get; }

        public ConditionTypeValueHolder(string value)
        {
            Value = value;
        }
    }
}
