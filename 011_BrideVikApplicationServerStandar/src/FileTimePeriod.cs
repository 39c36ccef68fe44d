/*
 * Identifies which archive file a moment belongs to. The interval constructor reduces a DateTime
 * to nothing, a year, or a year and month, depending on the configured file interval.
 * BuildFileName turns that period into a file name prefix. Equals and GetHashCode compare only
 * Year and Month, so two timestamps in the same period give equal values and the same file name.
 */
using System;
using System.Globalization;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard
{
    /// <summary>
    /// The period an archive or recording file covers: a year, a month of a year, or no period at all
    /// (continuous, one file). Equal periods map to the same file.
    /// </summary>
    public struct FileTimePeriod : IEquatable<FileTimePeriod>
    {
        /// <summary>
        /// Year is always set here, so a period built this way is never continuous.
        /// </summary>
        public FileTimePeriod(int year, int? month)
        {
            Year = year;
            Month = month;
        }

        /// <summary>
        /// An interval outside the three handled cases throws NotSupportedException carrying the
        /// value's name.
        /// </summary>
        public FileTimePeriod(MessageArchiveFileInterval fileInterval, DateTime dateTime)
        {
            switch (fileInterval)
            {
                case MessageArchiveFileInterval.Continuous:
                    Year = null;
                    Month = null;
                    break;
                case MessageArchiveFileInterval.Yearly:
                    Year = dateTime.Year;
                    Month = null;
                    break;
                case MessageArchiveFileInterval.Monthly:
                    Year = dateTime.Year;
                    Month = dateTime.Month;
                    break;
                default:
                    throw new NotSupportedException(fileInterval.ToString());
            }
        }

        public int? Year { get; }

        public int? Month { get; }

        public bool IsContinuous => Year == null;

        /// <summary>Builds "[year_[month_]]baseName.extension", e.g. "2024_03_Messages.sqlite".</summary>
        public string BuildFileName(string baseName, string extension)
        {
            // Continuous gives just "Messages.db" and Yearly 2024 gives "2024_Messages.db". The
            // "0000" pad turns year 987 into "0987", and a month is only added after a year.
            var prefix = Year == null ? string.Empty : Year.Value.ToString("0000", CultureInfo.InvariantCulture) + "_";
            if (Year != null && Month != null)
                prefix += Month.Value.ToString("00", CultureInfo.InvariantCulture) + "_";
            return prefix + baseName + "." + extension;
        }

        public bool Equals(FileTimePeriod other) => Year == other.Year && Month == other.Month;

        public override bool Equals(object obj) => obj is FileTimePeriod other && Equals(other);

        /// <summary>
        /// Uses the same two fields as Equals, so equal periods hash alike. For example, March 2024
        /// gives 2024 * 13 + 3 = 26315, and a continuous period gives 0.
        /// </summary>
        public override int GetHashCode() => (Year ?? 0) * 13 + (Month ?? 0);
    }
}
