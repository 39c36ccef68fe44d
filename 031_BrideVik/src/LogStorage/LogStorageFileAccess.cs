using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrideVik;

namespace BrideVik.LogStorage
{
    /// <summary>
    /// Provides methods for storing and loading files for the <see cref="LogStorage" /> class.
    /// </summary>
    public static class LogStorageFileAccess
    {
        // Example: Logs_2013_12.xml
        private const string m_XmlLogFileName = "Logs_{0}_{1}.xml";

        /// <summary>
        /// Saves all entries that are not stored in files.
        /// </summary>
        /// <param name="entries">The instances of <see cref="AppTraceEntry" /> to save.</param>
        /// <param name="traceFileDirectory">The directory in that the trace files are stored.</param>
        /// <returns>A collection of saved staging file names.</returns>
        public static List<LogFileNameInfo> SaveNewTraces(IEnumerable<AppTraceEntry> entries, string traceFileDirectory)
        {
            if ((entries == null))
            {
                throw new ArgumentNullException("entries");
            }

            Dictionary<LogFileNameInfo, List<AppTraceEntry>> groupedEntries = GetGroupedTraces(entries);
            List<LogFileNameInfo> savedFileNames = new List<LogFileNameInfo>();
            foreach (KeyValuePair<LogFileNameInfo, List<AppTraceEntry>> kvp in groupedEntries)
            {
                try
                {
                    // A failing month is skipped silently. Its entries are lost, and the other
                    // months are still written.
                    UpdateTraceFile(traceFileDirectory, kvp.Key, kvp.Value);
                    savedFileNames.Add(kvp.Key);
                }
                catch (Exception)
                {
                }
            }

            return savedFileNames;
        }

        /// <summary>
        /// Loads the specified log file.
        /// </summary>
        /// <param name="traceFileDirectory">The directory in that the trace files are stored.</param>
        /// <param name="fileNameInfo">The instance of <see cref="LogFileNameInfo" /> to load.</param>
        /// <returns>A collection of loaded entries.</returns>
        public static IEnumerable<AppTraceEntry> LoadFile(string traceFileDirectory, LogFileNameInfo fileNameInfo)
        {
            if ((traceFileDirectory == null))
            {
                throw new ArgumentNullException("traceFileDirectory");
            }

            if ((fileNameInfo == null))
            {
                throw new ArgumentNullException("fileNameInfo");
            }

            try
            {
                // Any load failure gives an empty list, so callers treat an unreadable file like
                // an empty one.
                return LogFilePersistence.Load(GetLogFilePath(traceFileDirectory, fileNameInfo.Year, fileNameInfo.Month));
            }
            catch (Exception)
            {
                return new List<AppTraceEntry>();
            }
        }

        /// <summary>
        /// Gets the file name information that is stored last before a specified date/time or the latest at all.
        /// </summary>
        /// <param name="traceFileDirectory">The directory in that the trace files are stored.</param>
        /// <param name="referenceFileNameInfo">The instance of <see cref="LogFileNameInfo" /> that defines the
        /// reference. Only entries are included that are stored before the file name is specified. If this is
        /// <c>null</c> the latest file is searched.</param>
        /// <returns>An instance of <see cref="LogFileNameInfo" /> defining the last file stored before the
        /// specified date or <c>null</c> if no such file exists.</returns>
        public static LogFileNameInfo GetLogFileBefore(string traceFileDirectory, LogFileNameInfo referenceFileNameInfo)
        {
            if ((traceFileDirectory == null))
            {
                throw new ArgumentNullException("traceFileDirectory");
            }

            List<int> availableYears = GetAvailableYears(traceFileDirectory);
            if ((!SharedUtilities.AnyAllowNull(availableYears)))
            {
                return null;
            }

            int year;
            int month;
            if ((referenceFileNameInfo == null))
            {
                // Starting one year past the newest year, in month 12, makes every existing file
                // count as "before".
                year = availableYears.Max() + 1;
                month = 12;
            }
            else
            {
                year = referenceFileNameInfo.Year;
                month = referenceFileNameInfo.Month;
            }

            foreach (int fileYear in availableYears.OrderByDescending(a => a))
            {
                if ((fileYear > year))
                {
                    // File is newer
                    continue;
                }

                foreach (int fileMonth in GetAvailableMonths(traceFileDirectory, fileYear).OrderByDescending(a => a))
                {
                    if ((fileYear == year))
                    {
                        // In the reference year, only months earlier than the reference month
                        // qualify.
                        if ((fileMonth >= month))
                        {
                            continue;
                        }

                        return new LogFileNameInfo(fileYear, fileMonth);
                    }

                    // Any earlier year qualifies, and its newest month comes first.
                    return new LogFileNameInfo(fileYear, fileMonth);
                }
            }

            return null;
        }

        private static List<int> GetAvailableYears(string traceFileDirectory)
        {
            List<int> availableYears = new List<int>();
            try
            {
                if ((!Directory.Exists(traceFileDirectory)))
                {
                    return availableYears;
                }

                string[] subDirectories = Directory.GetDirectories(traceFileDirectory);
                foreach (string path in subDirectories)
                {
                    string directoryName = Path.GetFileName(path);
                    int year;
                    // Only four-digit folder names that parse as numbers count as year folders.
                    // Other folders are ignored.
                    if ((!string.IsNullOrEmpty(directoryName) && directoryName.Length == 4)
                                && int.TryParse(directoryName, NumberStyles.Any, CultureInfo.InvariantCulture,
                                    out year))
                    {
                        availableYears.Add(year);
                    }
                }

                return availableYears;
            }
            catch (Exception ex)
            {
                AppTracer.WriteLine(ex.ToString(), "GetAvailableYears");
                return availableYears;
            }
        }

        private static List<int> GetAvailableMonths(string traceFileDirectory, int year)
        {
            List<int> availableMonths = new List<int>();
            try
            {
                string directory = GetYearLogDirectory(traceFileDirectory, year);
                if ((!Directory.Exists(directory)))
                {
                    return availableMonths;
                }

                string[] files = Directory.GetFiles(directory, "Logs*" + ".xml");
                foreach (string path in files)
                {
                    string fileName = Path.GetFileNameWithoutExtension(path);
                    int month;
                    // The month comes from the last two characters of the file name, so
                    // "Logs_2013_12" gives 12. Names with a non-numeric tail are ignored.
                    if (((!string.IsNullOrEmpty(fileName) && fileName.Length >= 2)
                                && int.TryParse(fileName.Substring(fileName.Length - 2, 2), NumberStyles.Any, CultureInfo.InvariantCulture, out month)))
                    {
                        availableMonths.Add(month);
                    }
                }

                return availableMonths;
            }
            catch (Exception)
            {
                return availableMonths;
            }
        }

        private static string GetYearLogDirectory(string traceFileDirectory, int year)
        {
            return Path.Combine(traceFileDirectory, year.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets a file name for a specified log entry.
        /// </summary>
        /// <param name="traceFileDirectory">The directory in that the trace files are stored.</param>
        /// <param name="year">The year in that the entry has been written.</param>
        /// <param name="month">The month in that the entry has been written.</param>
        public static string GetLogFilePath(string traceFileDirectory, int year, int month)
        {
            string fileName = string.Format(LogStorageFileAccess.m_XmlLogFileName, year.ToString(CultureInfo.InvariantCulture),
                month.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0'));
            return Path.Combine(GetYearLogDirectory(traceFileDirectory, year), fileName);
        }

        private static void UpdateTraceFile(string traceFileDirectory, LogFileNameInfo fileNameInfo, List<AppTraceEntry> newEntries)
        {
            string filePath = GetLogFilePath(traceFileDirectory, fileNameInfo.Year, fileNameInfo.Month);
            // Read-modify-write of the whole month file. New entries are appended after the
            // existing ones.
            List<AppTraceEntry> fileEntries = LogFilePersistence.Load(filePath);

            fileEntries.AddRange(newEntries);

            LogFilePersistence.Save(fileEntries, filePath);
        }

        private static Dictionary<LogFileNameInfo, List<AppTraceEntry>> GetGroupedTraces(IEnumerable<AppTraceEntry> entries)
        {
            Dictionary<LogFileNameInfo, List<AppTraceEntry>> newTraces = new Dictionary<LogFileNameInfo, List<AppTraceEntry>>();
            LogFileNameInfo currentFileName = null;
            List<AppTraceEntry> currentEntries = null;

            foreach (AppTraceEntry record in entries)
            {
                LogFileNameInfo fileName = GetEntryFileNameInfo(record);

                // Consecutive runs are grouped. If input goes back to a month seen earlier,
                // the run is appended to that month's existing group.
                if ((!object.Equals(fileName, currentFileName)))
                {
                    if (currentFileName != null)
                    {
                        AddToGroup(newTraces, currentFileName, currentEntries);
                    }

                    currentFileName = fileName;
                    currentEntries = new List<AppTraceEntry>();
                }

                currentEntries.Add(record);
            }

            if ((currentFileName != null))
            {
                AddToGroup(newTraces, currentFileName, currentEntries);
            }

            return newTraces;
        }

        private static void AddToGroup(Dictionary<LogFileNameInfo, List<AppTraceEntry>> groups, LogFileNameInfo key, List<AppTraceEntry> groupEntries)
        {
            List<AppTraceEntry> existing;
            if (groups.TryGetValue(key, out existing))
            {
                existing.AddRange(groupEntries);
            }
            else
            {
                groups.Add(key, groupEntries);
            }
        }

        private static LogFileNameInfo GetEntryFileNameInfo(AppTraceEntry entry)
        {
            // The file is chosen by the entry's own timestamp, not by the time it is saved.
            int year = entry.TimeStamp.Year;
            int month = entry.TimeStamp.Month;

            return new LogFileNameInfo(year, month);
        }
    }
}
