/*
 * Turns one configured recording into rows of a CSV file, where each row holds a local timestamp
 * and the formatted value of every column, joined by the export culture's list separator. A caller
 * ticks the recorder once per second with SecondEllapsed and checks IsNewValueRequired. When a row
 * is due, the caller passes the read values to AddNewRow, which restarts the countdown and queues
 * the row. A background task then groups queued rows by file time period and appends them to one
 * file per period, writing a header when it creates a file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.CsvFilesWriter;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    sealed class CsvFileRecorder
    {
        private readonly string m_CsvFilesDirectory;
        private readonly CsvFilesDataPointRecordingContext m_CsvFilesContext;
        private readonly IDiagnosisAccess m_DiagnosisAccess;
        private readonly CsvFileDataPointRecordingData m_CsvFileDataPointRecordingData;
        /// <summary>
        /// Only the columns that name a data point, in column order, so columns without one never
        /// cause a read.
        /// </summary>
        private readonly List<string> m_DataPointNames;

        /// <summary>
        /// Seconds left until the next row is due; it starts at zero, so the first tick drives it
        /// to -1 and a row is requested at once.
        /// </summary>
        private volatile int m_SecondsCountDown;

        private class CsvRow
        {
            public DateTime Timestamp { get; }
            public string Row { get; }

            public CsvRow(DateTime timestamp, string row)
            {
                Timestamp = timestamp;
                Row = row;
            }
        }

        private string m_LastFilePath;
        /// <summary>
        /// Rows queued since the last hand-off to the writer; null when nothing is queued, and
        /// guarded by lock(this).
        /// </summary>
        private List<CsvRow> m_PendingRows;
        /// <summary>
        /// Non-null while a background write runs; a call made then leaves its rows queued for a
        /// later AddNewRow.
        /// </summary>
        private Task m_CurrentWriteTask;

        public CsvFileRecorder([NotNull] CsvFilesDataPointRecordingContext csvFilesContext, [NotNull] CsvFileDataPointRecordingData csvFileDataPointRecordingData, IDiagnosisAccess diagnosisAccess)
        {
            if (csvFilesContext == null)
                throw new ArgumentNullException(nameof(csvFilesContext));

            // ReSharper disable once JoinNullCheckWithUsage
            if (csvFileDataPointRecordingData == null)
                throw new ArgumentNullException(nameof(csvFileDataPointRecordingData));

            m_CsvFileDataPointRecordingData = csvFileDataPointRecordingData;
            m_CsvFilesContext = csvFilesContext;
            m_DiagnosisAccess = diagnosisAccess;

            m_CsvFilesDirectory = m_CsvFilesContext.CsvFilesDirectory;

            m_DataPointNames = csvFileDataPointRecordingData.Columns.Where(b => !string.IsNullOrEmpty(b.DataPoint)).Select(a => a.DataPoint).ToList();
        }

        public IEnumerable<string> DataPointNames => m_DataPointNames.ToArray();

        /// <summary>
        /// Integer division drops the remainder, so 2500 ms gives 2 s, and anything below 1000 ms
        /// gives 0, which makes the recorder due on every tick. With 5 s, AddNewRow sets 5 and the
        /// ticks lower it to 4, 3, 2, 1, 0, so the next row is requested on the fifth tick.
        /// </summary>
        private int RecordingIntervalInSeconds => m_CsvFileDataPointRecordingData.RecordingIntervalInMilliseconds / 1000;

        public void SecondEllapsed()
        {
            lock (this)
            {
                m_SecondsCountDown--;
            }
        }

        public bool IsNewValueRequired()
        {
            lock (this)
            {
                if (m_SecondsCountDown <= 0)
                {
                    return true;
                }

                return false;
            }
        }

        public void AddNewRow(DateTime timestamp, IReadOnlyDictionary<string, StatusValue> values)
        {
            var row = new List<string>(m_CsvFileDataPointRecordingData.Columns.Length);
            row.Add(timestamp.ToString(m_CsvFilesContext.CultureInfo));

            var listSeparator = m_CsvFilesContext.CultureInfo.TextInfo.ListSeparator;

            foreach (var column in m_CsvFileDataPointRecordingData.Columns)
            {
                // Stays null, and becomes an empty field, when the column has no data point, the
                // value is missing or null, or the read did not succeed.
                string dataPointValue = null;

                if (!string.IsNullOrEmpty(column.DataPoint))
                {
                    if (values.TryGetValue(column.DataPoint, out var statusValue))
                    {
                        if (statusValue != null)
                        {
                            if (statusValue.AccessState == AccessState.Succeeded)
                            {
                                dataPointValue = statusValue.Value;
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(dataPointValue))
                {
                    row.Add(GetFormattedValue(dataPointValue, column, listSeparator));
                }
                else
                {
                    row.Add(string.Empty);
                }
            }

            // Fields are joined without quoting here; text values were already quoted per field in
            // GetFormattedValue.
            var csvRow = string.Join(listSeparator, row);

            lock (this)
            {
                if (m_PendingRows == null)
                {
                    m_PendingRows = new List<CsvRow>();
                }

                m_PendingRows.Add( new CsvRow(timestamp, csvRow) );
                // The countdown is reset only here, so a tick that delivers no values leaves the
                // recorder due again on the next tick.
                m_SecondsCountDown = this.RecordingIntervalInSeconds;
            }

            WritePendingRowsAsync();
        }

        /// <summary>
        /// Copies the queue under the lock and sets it to null, so rows added meanwhile start a
        /// fresh list, then writes the copy on a thread-pool task.
        /// </summary>
        async void WritePendingRowsAsync()
        {
            if (m_CurrentWriteTask != null)
                // task already in progress
                return;

            List<CsvRow> pendingRows = null;

            lock (this)
            {
                if (m_PendingRows == null || m_PendingRows.Count == 0)
                    // nothing to write
                    return;

                pendingRows = m_PendingRows.ToList();
                m_PendingRows = null;
            }

            m_CurrentWriteTask = Task.Run(() =>
            {
                try
                {
                    var fileTimePeriod = GetFileTimePeriod(pendingRows[0].Timestamp);

                    if (pendingRows.Select(a => GetFileTimePeriod(a.Timestamp)).All(b => b.Equals(fileTimePeriod)))
                    {
                        // all pending rows belong to the same file.
                        TryWriteNewRows(pendingRows.Select(a => a.Row), fileTimePeriod);
                    }
                    else
                    {
                        // pending values cover more than one file, so orders pending rows per file
                        foreach (var grouping in pendingRows.GroupBy(a => GetFileTimePeriod(a.Timestamp)))
                        {
                            // GroupBy keeps the first-seen order of periods and the row order
                            // inside each group.
                            TryWriteNewRows(grouping.Select(a => a.Row), grouping.Key);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only traced; the rows of this copy are not queued again.
                    AppTracer.WriteLine(ex);
                }
            });

            await m_CurrentWriteTask;
            m_CurrentWriteTask = null;
        }

        /// <summary>
        /// Makes up to three attempts with a 250 ms pause after each failure; when all three fail,
        /// the last exception message goes to the diagnosis access. newRows is lazy, so each
        /// attempt enumerates it again.
        /// </summary>
        void TryWriteNewRows(IEnumerable<string> newRows, FileTimePeriod fileTimePeriod)
        {
            var csvFilePath = GetFilePath(fileTimePeriod);
            string errorMessage = null;

            int writeRetries = 3;
            while (writeRetries > 0)
            {
                try
                {
                    WriteNewRowsInternal(newRows, csvFilePath);
                    return;
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);

                    System.Threading.Thread.Sleep(250);
                    errorMessage = ex.Message;
                }

                writeRetries--;
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                // data could not be written because of errors.
                DataPointRecordingDiagnosisHelper.SetError(m_DiagnosisAccess, "Error while writing to csv " + csvFilePath + " " + errorMessage);
            }
        }

        void WriteNewRowsInternal(IEnumerable<string> newRows, string filePath)
        {
            if (newRows == null)
                return;

            // A path that differs from the last one and does not exist means a new file: its
            // directory is created and the header is written first.
            if (m_LastFilePath == filePath || File.Exists(filePath))
            {
                // Appended lines use UTF-8 without a byte order mark, while a new file is written
                // with Encoding.UTF8, which puts a mark only at the start of the file.
                File.AppendAllLines(filePath, newRows, new UTF8Encoding(false));
            }
            else
            {
                var dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                var csv = new List<string>(newRows);
                csv.Insert(0, GetHeaderRow());
                File.WriteAllLines(filePath, csv, Encoding.UTF8);
            }

            m_LastFilePath = filePath;
        }

        /// <summary>
        /// A column without a data point still gets a header entry, which matches its empty field
        /// in every row.
        /// </summary>
        string GetHeaderRow()
        {
            var columnNames = new List<string>(m_CsvFileDataPointRecordingData.Columns.Length);

            foreach (var column in m_CsvFileDataPointRecordingData.Columns)
            {
                columnNames.Add(column.Name);
            }

            columnNames.Insert(0, "Timestamp");
            return string.Join(m_CsvFilesContext.CultureInfo.TextInfo.ListSeparator, columnNames);
        }

        /// <summary>
        /// Rows of one period always map to the same path, because the file name is built from the
        /// period and the recording's name.
        /// </summary>
        string GetFilePath(FileTimePeriod fileTimePeriod)
        {
            string fileName = fileTimePeriod.BuildFileName(m_CsvFileDataPointRecordingData.Name, "csv");
            return Path.Combine(m_CsvFilesDirectory, fileName);
        }

        FileTimePeriod GetFileTimePeriod(DateTime dateTimeLocal)
        {
            return new FileTimePeriod(m_CsvFileDataPointRecordingData.FileInterval, dateTimeLocal);
        }

        /// <summary>
        /// Without NumberOfDecimals, the value is quoted for CSV. Otherwise it is parsed as an
        /// invariant number and reformatted, so "3.14159" with 2 decimals becomes "3.14", or "3,14"
        /// in a culture that uses a comma. Both the reformatted numbers and values that do not
        /// parse are returned unquoted.
        /// </summary>
        string GetFormattedValue(string dataPointValue, CsvFileDataPointRecordingColumnData column, string csvSeparator)
        {
            if (string.IsNullOrEmpty(dataPointValue))
            {
                return dataPointValue;
            }

            if (!column.NumberOfDecimals.HasValue)
            {
                return CsvExportUtilities.GetCsvQuotedValue(dataPointValue, csvSeparator);
            }

            try
            {
                if (double.TryParse(dataPointValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var val))
                {
                    return val.ToString(string.Format("F{0}", column.NumberOfDecimals.Value), m_CsvFilesContext.CultureInfo);
                }
            }
            catch (Exception)
            {
                // do nothing
            }

            return dataPointValue;
        }
    }
}
