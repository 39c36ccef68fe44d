/*
 * Parses invariant-culture number strings into doubles and turns native value strings into display
 * text using a DisplayFormat or NumberFormat. The parsing and formatting methods swallow parse and
 * formatter exceptions and answer null, or a default, instead. Callers therefore see a missing
 * result rather than an error; only a null NumberFormat passed straight to
 * GetFormattedNumericValue throws. Display formatting routes numbers through the string overload,
 * which parses invariantly before handing a double to NumberFormat.GetFormattedValue.
 */
using System;
using System.Globalization;

namespace BrideVik.App
{
    public static class Conversion
    {
        /// <summary>
        /// Trims, then accepts only finite numbers: " 12.5 " gives 12.5, while "NaN" or a magnitude
        /// too large for a double gives null.
        /// </summary>
        public static double? GetDoubleValueOrNull(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            try
            {
                double doubleResult;
                if (double.TryParse(value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out doubleResult))
                {
                    if (double.IsNaN(doubleResult) ||
                        double.IsInfinity(doubleResult) ||
                        double.IsNegativeInfinity(doubleResult) ||
                        double.IsPositiveInfinity(doubleResult))
                    {
                        return null;
                    }

                    return doubleResult;
                }
            }
            catch (Exception)
            {
                // Fall through
            }

            return null;
        }

        /// <summary>
        /// Null, empty, unparsable and non-finite input all fall back to defaultValue, which is 0
        /// unless given.
        /// </summary>
        public static double GetDoubleOrDefault(string value, double defaultValue = 0)
        {
            double? result = GetDoubleValueOrNull(value);

            return result ?? defaultValue;
        }

        /// <summary>
        /// A missing culture means CurrentCulture. WithoutFormatting returns nativeValue unchanged.
        /// A null format passes that check, then throws inside the try and so yields null, as does
        /// any failure of the date-time or number formatter.
        /// </summary>
        public static string GetFormattedDisplayValue(string nativeValue, DisplayFormat format, CultureInfo cultureInfo = null)
        {
            if (cultureInfo == null)
            {
                cultureInfo = CultureInfo.CurrentCulture;
            }

            if (format?.FormatType == DisplayFormatType.WithoutFormatting)
            {
                return nativeValue;
            }

            try
            {
                if (format == null)
                {
                    throw new ArgumentNullException(nameof(format));
                }

                // Any format type other than DateTimeFormat is treated as numeric.
                if (format.FormatType == DisplayFormatType.DateTimeFormat)
                {
                    return format.DateTimeFormat.GetFormattedValue(nativeValue, cultureInfo);
                }
                else
                {
                    //the numeric value needs to be passed as invariant value so that scaling is done correctly
                    return GetFormattedNumericValue(nativeValue, format.NumberFormat, false, false, cultureInfo);
                }
            }
            catch (Exception)
            {
                // Ignore
            }

            return null;
        }

        /// <summary>
        /// Converts the double to its invariant string and reuses the string overload, so both
        /// share the same parsing and error handling.
        /// </summary>
        public static string GetFormattedNumericValue(double value,
                                                      NumberFormat format,
                                                      bool onlyNumericFormatting = false,
                                                      bool noScaling = false,
                                                      CultureInfo cultureInfo = null)
        {
            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            return GetFormattedNumericValue(value.ToString(CultureInfo.InvariantCulture), format, onlyNumericFormatting, noScaling, cultureInfo);
        }

        public static string GetFormattedNumericValue(string invariantValue,
                                                      NumberFormat format,
                                                      bool onlyNumericFormatting = false,
                                                      bool noScaling = false,
                                                      CultureInfo cultureInfo = null)
        {
            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            try
            {
                double doubleValue;
                // Text that does not parse gives null, and so does an exception from
                // NumberFormat.GetFormattedValue. cultureInfo is passed through unchanged, even
                // when null.
                if (double.TryParse(invariantValue, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
                {
                    return format.GetFormattedValue(doubleValue, onlyNumericFormatting, noScaling, cultureInfo);
                }
            }
            catch (Exception)
            {
                // Ignore
            }

            return null;
        }
    }
}
