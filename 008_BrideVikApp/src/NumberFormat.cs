/*
 * Describes a numeric display format as optional decimals, an optional scaling factor, and prefix
 * and suffix text, or as a time-span marker. A format string has a prefix, a number part and a
 * suffix. The number part is either a bare run of '0' and '.' characters or braces holding
 * "decimals:Fscale", as in "T={0.00:F0.1} K". Parsing tries the braces form first and then the
 * bare run, and BuildFormatString writes the braces form only when a scaling factor is present.
 * GetFormattedValue applies scaling, decimals and culture, then wraps the result in the prefix and
 * suffix. GetPlainNumberValue strips the prefix and suffix from user text again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BrideVik.App
{
    public class NumberFormat
    {
        /// <summary>
        /// When null, the number is formatted with the culture's default ToString rather than a
        /// fixed pattern.
        /// </summary>
        public int? NumberOfDecimals { get; }

        public double? ScalingFactor { get; }

        public string Prefix { get; }
        
        public string Suffix { get; }

        public bool IsTimeSpan { get; }

        public NumberFormat(int? numberOfDecimals, double? scalingFactor, string prefix, string suffix)
        {
            NumberOfDecimals = numberOfDecimals;
            ScalingFactor = scalingFactor;
            Prefix = prefix;
            Suffix = suffix;
            IsTimeSpan = false;
        }
        
        /// <summary>
        /// Only this constructor sets IsTimeSpan. The other properties stay null.
        /// </summary>
        public NumberFormat()
        {
            IsTimeSpan = true;
        }

        /// <summary>
        /// IsTimeSpan stays false here even when the string matches TimeSpanFormat.
        /// </summary>
        public NumberFormat(string formatString)
        {
            GetNumberFormatInfos(formatString, out int? numberOfDecimals, out double? scalingFactor, out string prefix, out string suffix);
            NumberOfDecimals = numberOfDecimals;
            ScalingFactor = scalingFactor;
            Prefix = prefix;
            Suffix = suffix;
        }

        /// <summary>
        /// The comparison ignores case, so "{t}" also matches.
        /// </summary>
        public static bool IsTimeSpanFormat(string format)
        {
            if (!string.IsNullOrEmpty(format) && format.ToLowerInvariant() == TimeSpanFormat.ToLowerInvariant())
            {
                return true;
            }
            return false;
        }

        public static string TimeSpanFormat => "{T}";

        public string ToInvariantFormatString()
        {
            if (IsTimeSpan)
            {
                return TimeSpanFormat;
            }
            return BuildFormatString(NumberOfDecimals, ScalingFactor, Prefix, Suffix);
        }

        /// <summary>
        /// Example: with ScalingFactor 0.1, 2 decimals, prefix "T=" and suffix " K", an input of
        /// 233.7 scales to 23.37 and prints "T=23.37 K" in an invariant culture. noScaling skips
        /// the multiplication, and onlyNumericFormatting drops the prefix and suffix.
        /// </summary>
        public string GetFormattedValue(double numericValue, bool onlyNumericFormatting = false, bool noScaling = false, CultureInfo cultureInfo = null)
        {
            if (cultureInfo == null)
            {
                cultureInfo = CultureInfo.CurrentCulture;
            }

            if (ScalingFactor != null && !noScaling)
            {
                //Notes on Round: Math.Round must be used, otherwise the value can be extended up to 15 digits: 23.37 -> 23.370000000000001
                //Furthermore it's unknown how precise "ToString" is, since Double.ToString is being used.
                numericValue *= ScalingFactor.Value;
                numericValue = Math.Round(numericValue, 9); 
            }
            
            string mainValue;
            if (NumberOfDecimals != null)
            {
                // Builds a custom pattern with a fixed count of zeros after the point. For
                // example, 3 gives "0.000".
                var formatString = "0." + new string('0', NumberOfDecimals.Value);
                mainValue = numericValue.ToString(formatString, cultureInfo);
            }
            else
            {
                mainValue = numericValue.ToString(cultureInfo);
            }

            if (onlyNumericFormatting)
            {
                return mainValue;
            }

            var sb = new StringBuilder();
            
            if (!string.IsNullOrEmpty(Prefix))
            {
                sb.Append(Prefix);
            }
            
            sb.Append(mainValue);
            
            if (!string.IsNullOrEmpty(Suffix))
            {
                sb.Append(Suffix);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Trimmed prefix and suffix are removed at most once each, compared case-insensitively in
        /// the current culture. For example, prefix "$ " with text "$ 12.5" gives "12.5" after the
        /// final trim. Null or empty text is returned as is.
        /// </summary>
        public string GetPlainNumberValue(string text)
        {
            var plainValue = text;
            if (!string.IsNullOrEmpty(text))
            {
                if (!string.IsNullOrEmpty(Prefix))
                {
                    var trimmedPrefix = Prefix.Trim();
                    if (plainValue.StartsWith(trimmedPrefix, StringComparison.CurrentCultureIgnoreCase))
                    {
                        plainValue = plainValue.Substring(trimmedPrefix.Length);
                    }
                }
                if (!string.IsNullOrEmpty(Suffix))
                {
                    var trimmedSuffix = Suffix.Trim();
                    if (plainValue.EndsWith(trimmedSuffix, StringComparison.CurrentCultureIgnoreCase))
                    {
                        plainValue = plainValue.Substring(0, plainValue.Length - trimmedSuffix.Length);
                    }
                }
            }
            else
            {
                return text;
            }

            return plainValue.Trim();
        }

        /// <summary>
        /// An empty string or "G" leaves every output null. When neither parser matches, the
        /// outputs stay null as well.
        /// </summary>
        private static void GetNumberFormatInfos(string formatString, out int? numberOfDecimals, out double? scalingFactor, out string prefix, out string suffix)
        {
            scalingFactor = null;
            numberOfDecimals = null;
            prefix = null;
            suffix = null;

            if (string.IsNullOrEmpty(formatString) || formatString == "G")
            {
                return;
            }
            
            // The braces form is tried first. If it fails, the simple scan overwrites the prefix
            // and suffix it set.
            if (!GetNumberFormatInBrackets(formatString, out prefix, out string numberFormat, out suffix)
                && !GetSimpleNumberFormat(formatString, out prefix, out numberFormat, out suffix))
            {
                return;
            }

            GetNumberFormatDetails(numberFormat, out numberOfDecimals, out scalingFactor);

        }

        /// <summary>
        /// Example: 2 decimals, scaling 0.1, prefix "T=" and suffix " K" give "T={0.00:F0.1} K".
        /// Without prefix, suffix and decimals the result is "G".
        /// </summary>
        public static string BuildFormatString(int? numberOfDecimals, double? scalingFactor, string prefix, string suffix)
        {
            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(suffix) && numberOfDecimals == null)
            {
                return "G";
            }

            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(prefix))
            {
                sb.Append(prefix);
            }
            
            var numberFormat = BuildNumberFormat(numberOfDecimals, scalingFactor);
            if (!string.IsNullOrEmpty(numberFormat))
            {
                sb.Append(numberFormat);
            }

            if (!string.IsNullOrEmpty(suffix))
            {
                sb.Append(suffix);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Null or non-positive decimals give "0". A scaling factor wraps the pattern as
        /// "{pattern:Fscale}", with the scale written in invariant culture, so 0.5 becomes
        /// "{0:F0.5}".
        /// </summary>
        public static string BuildNumberFormat(int? numberOfDecimals, double? scalingFactor)
        {
            string format;

            var sb = new StringBuilder();
            if (numberOfDecimals != null && numberOfDecimals.Value > 0)
            {
                sb.Append("0." + new string('0', numberOfDecimals.Value));
            }
            else
            {
                sb.Append("0");
            }

            format = sb.ToString();

            if (scalingFactor != null)
            {
                // The invariant culture keeps '.' as the separator so that GetNumberFormatDetails
                // can parse the value back with the invariant culture.
                var scalingFactorString = "F" + scalingFactor.Value.ToString(CultureInfo.InvariantCulture);

                var scalingFactorFormat = new StringBuilder();
                scalingFactorFormat.Append('{');
                scalingFactorFormat.Append(format);
                scalingFactorFormat.Append(":");
                scalingFactorFormat.Append(scalingFactorString);
                scalingFactorFormat.Append('}');

                return scalingFactorFormat.ToString();
            }
            else
            {
                return format;
            }
        }

        /// <summary>
        /// Finds the first run of '0' and '.' characters. Text before the run is the prefix and
        /// text after it is the suffix. For example, "ab0.00cd" gives prefix "ab", number "0.00"
        /// and suffix "cd". Other digits and '#' are not part of the run.
        /// </summary>
        private static bool GetSimpleNumberFormat(string formatString, out string prefix, out string numberFormat, out string suffix)
        {
            prefix = null;
            numberFormat = null;
            suffix = null;

            if (string.IsNullOrEmpty(formatString))
            {
                return false;
            }

            var possibleNumberCharacters = new List<char> { '0', '.' };

            var index = 0;
            var firstNumberCharacterIndex = -1;
            foreach (var character in formatString)
            {
                if (firstNumberCharacterIndex < 0)
                {
                    if (possibleNumberCharacters.Contains(character))
                    {
                        firstNumberCharacterIndex = index;
                    }
                }
                else
                {
                    if (!possibleNumberCharacters.Contains(character))
                    {
                        // The break skips the increment, so stepping back leaves index on the
                        // run's last character. In "ab0.00cd", index stops at 5.
                        index--;
                        break;
                    }
                }

                index++;
            }

            // When the run reaches the end of the string, the loop leaves index one past the end,
            // so it is pulled back to the last character.
            if (index >= formatString.Length)
            {
                index = formatString.Length - 1;
            }

            if (firstNumberCharacterIndex < 0)
            {
                return false;
            }

            if (firstNumberCharacterIndex <= index)
            {
                numberFormat = formatString.Substring(firstNumberCharacterIndex, index - firstNumberCharacterIndex + 1);
                prefix = formatString.Substring(0, firstNumberCharacterIndex);
                var startIndexOfSuffix = firstNumberCharacterIndex + numberFormat.Length;
                // The suffix stays null when the run ends the string.
                if (startIndexOfSuffix < formatString.Length)
                {
                    suffix = formatString.Substring(startIndexOfSuffix);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The number part lies between the first '{' found by FindFirstEscaped and the first
        /// matching '}' after it. For example, "Temp {0.0:F2} K" gives prefix "Temp ", number
        /// "0.0:F2" and suffix " K". Doubled braces "{{" form an even run and are skipped.
        /// </summary>
        private static bool GetNumberFormatInBrackets(string format, out string prefix, out string numberFormat, out string suffix)
        {
            const char openingBracket = '{';
            const char closingBracket = '}';

            prefix = null;
            numberFormat = null;
            suffix = null;
            if (string.IsNullOrEmpty(format))
            {
                return false;
            }

            int? openingBracketIndex = FindFirstEscaped(format, openingBracket);
            if (openingBracketIndex == null)
            {
                return false;
            }

            int? closingBracketIndex = FindFirstEscaped(format, closingBracket, openingBracketIndex.Value + 1);
            if (closingBracketIndex == null)
            {
                return false;
            }

            // The length works out to closing minus opening minus one. With braces at 5 and 12,
            // this takes 6 characters starting at 6.
            numberFormat = format.Substring(openingBracketIndex.Value + 1, closingBracketIndex.Value - 1 - (openingBracketIndex.Value + 1) + 1);
            if (openingBracketIndex.Value > 0)
            {
                prefix = format.Substring(0, openingBracketIndex.Value);
            }

            if (closingBracketIndex.Value < format.Length - 1)
            {
                suffix = format.Substring(closingBracketIndex.Value + 1);
            }

            return true;
        }

        /// <summary>
        /// Returns the index of the last character in the first run of the character whose length
        /// is odd, or null if there is none. For example, in "a{{b{c" the run at 1–2 is even and is
        /// skipped, and 4 is returned.
        /// </summary>
        private static int? FindFirstEscaped(string text, char character, int startIndex = 0)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            int escapeCharacterCount = 0;
            for (int i=startIndex; i<text.Length; i++)
            {
                if (text[i] == character)
                {
                    escapeCharacterCount++;
                    continue;
                }

                // An odd run has just ended at the previous position, so its last character is
                // returned.
                if (escapeCharacterCount % 2 == 1)
                {
                    return i - 1;
                }

                escapeCharacterCount = 0;
            }

            // Handles an odd run that ends the text.
            if (escapeCharacterCount % 2 == 1)
            {
                return text.Length - 1;
            }

            return null;
        }

        /// <summary>
        /// The part before ':' sets the decimals to the count of characters after the first '.'. No
        /// '.' gives 0, and so does a '.' at position 0, as in ".00". A second part of the form "F"
        /// plus a number, parsed in invariant culture, sets the scale. For example, "0.00:F10"
        /// gives 2 decimals and scale 10, and an unparsable scale stays null.
        /// </summary>
        private static void GetNumberFormatDetails(string numberFormat, out int? numberOfDecimals, out double? scalingFactor)
        {
            numberOfDecimals = null;
            scalingFactor = null;

            if (string.IsNullOrEmpty(numberFormat))
            {
                return;
            }

            var formatParts = numberFormat.Split(':');

            var mainFormat = formatParts[0];
            if (!string.IsNullOrEmpty(mainFormat))
            {
                int indexOfSeperator = mainFormat.IndexOf(".", StringComparison.CurrentCultureIgnoreCase);
                if (indexOfSeperator > 0)
                {
                    numberOfDecimals = mainFormat.Substring(indexOfSeperator).Length - 1;
                }
                else
                {
                    numberOfDecimals = 0;
                }
            }

            if (formatParts.Length > 1)
            {
                var scaleFormat = formatParts[1];
                if (!string.IsNullOrEmpty(scaleFormat))
                {
                    if (scaleFormat.StartsWith("F", StringComparison.OrdinalIgnoreCase))
                    {
                        if (double.TryParse(scaleFormat.Substring(1), NumberStyles.Any, CultureInfo.InvariantCulture, out double scale))
                        {
                            scalingFactor = scale;
                        }
                    }
                }
            }
        }
    }
}
