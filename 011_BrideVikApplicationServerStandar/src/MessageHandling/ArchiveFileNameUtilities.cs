/*
 * Maps between archive time periods and archive file names. BuildFileNameForFileSize turns an
 * interval and a moment into a name through FileTimePeriod, and GetTimePeriodOrNull reads the
 * period back out of a name. IsSpecificArchiveFile uses both: it parses a name and then rebuilds
 * it. GetArchiveBaseFileName picks the base name used for an archive's files.
 */
using System;
using System.Globalization;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal static class ArchiveFileNameUtilities
    {
        public static string BuildFileNameForFileSize(MessageArchiveFileInterval fileSize, DateTime dateTime, string baseName, string extension)
        {
            // The interval decides which parts of dateTime the period keeps, and
            // FileTimePeriod.BuildFileName decides the name format.
            var fileTime = new FileTimePeriod(fileSize, dateTime);
            return fileTime.BuildFileName(baseName, extension);
        }

        /// <summary>
        /// Continuous always yields a default period without reading the name; Yearly reads the leading
        /// year, Monthly the year and month. Parse failures are traced and give null rather than
        /// throwing.
        /// </summary>
        public static FileTimePeriod? GetTimePeriodOrNull(MessageArchiveFileInterval fileSize, [NotNull] string archiveFileName)
        {
            if (archiveFileName == null) throw new ArgumentNullException("archiveFileName");

            if (fileSize == MessageArchiveFileInterval.Continuous)
                return new FileTimePeriod();
            try
            {
                // Name segments are separated by underscores. The first segment is read as the
                // year and, for Monthly, the second as the month, using the invariant culture so
                // digits parse the same way on every host.
                string[] parts = archiveFileName.Split(new[] { '_' });

                if (fileSize == MessageArchiveFileInterval.Yearly)
                    return parts.Length < 1 ? (FileTimePeriod?)null : new FileTimePeriod(int.Parse(parts[0], CultureInfo.InvariantCulture), null);

                if (fileSize == MessageArchiveFileInterval.Monthly)
                {
                    if (parts.Length < 2)
                        return null;
                    int year = int.Parse(parts[0], CultureInfo.InvariantCulture);
                    int month = int.Parse(parts[1], CultureInfo.InvariantCulture);
                    return new FileTimePeriod(year, month);
                }
            }
            catch (Exception ex)
            {
                // A non-numeric or out-of-range segment ends up here, and the method then falls
                // through to null.
                AppTracer.WriteLine(ex);
            }
            return null;
        }

        /// <summary>
        /// <para>Checks, whether <paramref name="fileName"/> is a proper archive file name (based on <paramref name="fileSize"/>, <paramref name="baseName"/>
        /// and <paramref name="extension"/>).</para>
        /// </summary>
        public static bool IsSpecificArchiveFile([NotNull] string fileName, MessageArchiveFileInterval fileSize, string baseName, string extension)
        {
            if (fileName == null) throw new ArgumentNullException("fileName");
            FileTimePeriod? fileTimePeriod = GetTimePeriodOrNull(fileSize, fileName);
            if (fileTimePeriod == null)
                return false;
            // A name counts as an archive file only if it survives the round trip: the period
            // parsed from it must rebuild exactly this name, ignoring case, so a different base,
            // extension or extra text is rejected.
            string specificFileName = fileTimePeriod.Value.BuildFileName(baseName, extension);
            return string.Compare(fileName, specificFileName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static string GetArchiveBaseFileName(this MessageArchive archive)
        {
            // An archive whose name equals this fixed identifier stores its files under the base
            // name "Messages". Every other archive uses its own name.
            return archive.Name == "{1F746605-77A5-4D61-926A-E251036C231B}" ? "Messages" : archive.Name;
        }
    }
}
