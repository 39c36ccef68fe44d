/*
 * Describes a date/time display format as three flags: date, time, and seconds. Each combination
 * maps to a fixed invariant pattern string, formed by joining MM/dd/yyyy, HH:mm and HH:mm:ss with
 * a space, which is used for storage and parsing. When a value is formatted, the culture's own
 * short date and short or long time patterns are used instead of the invariant ones. Values arrive
 * as UTC and are converted to the machine's local time before formatting.
 */
using System;
using System.Globalization;

namespace BrideVik.App
{
    public class DateTimeFormat
    {
        private const string m_ShortDatePattern = "MM/dd/yyyy";
        private const string m_ShortTimePattern = "HH:mm";
        private const string m_ShortTimePatternWithSeconds = "HH:mm:ss";

        public bool IncludeDate { get; }

        public bool IncludeTime { get; }

        public bool IncludeSeconds { get; }

        public bool IsValid { get; }

        public string Format { get; }

        /// <summary>
        /// With neither date nor time set, IsValid is false and Format is an empty string. Seconds
        /// have no effect unless time is also set.
        /// </summary>
        public DateTimeFormat(bool includeDate, bool includeTime, bool includeSeconds)
        {
            IncludeDate = includeDate;
            IncludeTime = includeTime;
            IncludeSeconds = includeSeconds;
            IsValid = (IncludeDate || IncludeTime);
            Format = BuildInvariantFormat(includeDate, includeTime, includeSeconds);
        }

        /// <summary>
        /// Format keeps the caller's string as given. A failed parse never leaves IncludeTime set,
        /// so the repair below always yields date only, "MM/dd/yyyy". For example, "yyyy-MM-dd"
        /// becomes "MM/dd/yyyy".
        /// </summary>
        public DateTimeFormat(string formatString, bool makeValidIfInvalid = true)
        {
            IsValid = ParseFormatString(formatString, out bool includeDate, out bool includeTime, out bool includeSeconds);
            IncludeDate = includeDate;
            IncludeTime = includeTime;
            IncludeSeconds = includeSeconds;
            Format = formatString;
            if (makeValidIfInvalid && !IsValid)
            {
                IncludeDate = true;
                IncludeSeconds = false;
                Format = BuildInvariantFormat(IncludeDate, IncludeTime, IncludeSeconds);
                IsValid = true;
            }
        }

        /// <summary>
        /// Returns null for null or empty input. Input that cannot be parsed is returned unchanged
        /// rather than throwing.
        /// </summary>
        public string GetFormattedValue(string dateTimeAsInvariantUtc, CultureInfo cultureInfo = null)
        {
            if (cultureInfo == null)
            {
                cultureInfo = CultureInfo.CurrentCulture;
            }

            if (string.IsNullOrEmpty(dateTimeAsInvariantUtc))
            {
                return null;
            }

            try
            {
                // A string without an offset is taken as UTC, and a string with an offset is
                // converted to UTC. The Kind is then forced to Utc so that ToLocalTime performs
                // the conversion.
                var dt = DateTime.Parse(dateTimeAsInvariantUtc, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
                return GetFormattedValue(dt, cultureInfo);
            }
            catch (Exception)
            {
                return dateTimeAsInvariantUtc;
            }
        }

        public string GetFormattedValue(DateTime utcValue, CultureInfo cultureInfo = null)
        {
            if (cultureInfo == null)
            {
                cultureInfo = CultureInfo.CurrentCulture;
            }

            // ToLocalTime converts values whose Kind is Utc or Unspecified, and leaves values
            // already marked Local unchanged.
            return utcValue.ToLocalTime().ToString(GetFormatString(cultureInfo), cultureInfo);
        }

        /// <summary>
        /// For en-US with date and time but no seconds, this yields "M/d/yyyy h:mm tt". With no
        /// flags set it returns an empty string, and DateTime.ToString then falls back to its
        /// general format.
        /// </summary>
        public string GetFormatString(CultureInfo cultureInfo)
        {
            string format = "";
            if (IncludeDate)
            {
                var date = cultureInfo.DateTimeFormat.ShortDatePattern;
                format += date;
            }
            if (IncludeTime)
            {
                if (!string.IsNullOrEmpty(format))
                {
                    format += " ";
                }

                var time = IncludeSeconds 
                    ? cultureInfo.DateTimeFormat.LongTimePattern 
                    : cultureInfo.DateTimeFormat.ShortTimePattern;
                format += time;
            }

            return format;
        }

        public string GetInvariantFormatString()
        {
            return BuildInvariantFormat(IncludeDate, IncludeTime, IncludeSeconds);
        }

        /// <summary>
        /// Null or empty input counts as valid and means date only. Otherwise the trimmed string
        /// must be exactly one or two space-separated parts, compared case-sensitively with the
        /// invariant patterns. For example, "MM/dd/yyyy HH:mm:ss" sets all three flags, while a
        /// double space produces three parts and is rejected.
        /// </summary>
        public static bool ParseFormatString(string format, out bool includeDate, out bool includeTime, out bool includeSeconds)
        {
            includeDate = false;
            includeTime = false;
            includeSeconds = false;
            if (string.IsNullOrEmpty(format))
            {
                includeDate = true;
                return true;
            }

            format = format.Trim();
            var parts = format.Split(' ');
            if (parts.Length == 1)
            {
                if (format == m_ShortDatePattern)
                {
                    includeDate = true;
                    return true;
                }
                if (format == m_ShortTimePattern)
                {
                    includeTime = true;
                    return true;
                }
                if (format == m_ShortTimePatternWithSeconds)
                {
                    includeTime = true;
                    includeSeconds = true;
                    return true;
                }
            }
            else if (parts.Length == 2)
            {
                if (parts[0] != m_ShortDatePattern)
                {
                    return false;
                }

                includeDate = true;
                if (parts[1] == m_ShortTimePattern)
                {
                    includeTime = true;
                    return true;
                }
                if (parts[1] == m_ShortTimePatternWithSeconds)
                {
                    includeTime = true;
                    includeSeconds = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The inverse of ParseFormatString for valid combinations. For example, (true, true,
        /// false) gives "MM/dd/yyyy HH:mm".
        /// </summary>
        public static string BuildInvariantFormat(bool includeDate, bool includeTime, bool includeSeconds)
        {
            string format = "";
            if (includeDate)
            {
                format += m_ShortDatePattern;
            }
            if (includeTime)
            {
                if (!string.IsNullOrEmpty(format))
                {
                    format += " ";
                }

                if (includeSeconds)
                {
                    format += m_ShortTimePatternWithSeconds;
                }
                else
                {
                    format += m_ShortTimePattern;
                }
            }

            return format;
        }
    }
}
