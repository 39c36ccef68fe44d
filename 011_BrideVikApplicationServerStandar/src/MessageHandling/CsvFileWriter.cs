/*
 * Writes log message rows for one message archive into CSV files, one file per time period.
 * GetRelevantWriteJobs keeps the jobs that match the archive's message filter and groups them by
 * file time period. The caller formats each group's rows and passes them with the group's period
 * to WriteNewRows, which works out the file path and retries the write. A write to a path that is
 * neither the last one written nor on disk creates the directory and puts a header row first. Any
 * other write appends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal class CsvFileWriter
    {
        private readonly MessageArchive m_CsvMessageArchive;
        private readonly string m_CsvFilesDirectory;
        private readonly CsvFilesArchiveContext m_CsvFilesContext;
        private readonly IDiagnosisAccess m_DiagnosisAccess;

        /// <summary>
        /// Path of the last successful write. It is set only after the file call returns without an
        /// exception. A later write to the same path appends without checking File.Exists.
        /// </summary>
        private string m_LastFilePath;

        public IEnumerable<MessageTableColumnType> Columns
        {
            get
            {
                return m_CsvMessageArchive.Columns;
            }
        }

        #region Public Methods

        public CsvFileWriter([NotNull] CsvFilesArchiveContext csvFilesContext, [NotNull] MessageArchive csvMessageArchive, IDiagnosisAccess diagnosisAccess)
        {
            if (csvFilesContext == null)
            {
                throw new ArgumentNullException(nameof(csvFilesContext));
            }
            m_CsvMessageArchive = csvMessageArchive ?? throw new ArgumentNullException(nameof(csvMessageArchive));
            m_CsvFilesContext = csvFilesContext;
            m_DiagnosisAccess = diagnosisAccess;
            m_CsvFilesDirectory = m_CsvFilesContext.CsvFilesDirectory;
        }

        /// <summary>
        /// The query is deferred, so filtering and grouping run only when the caller enumerates it.
        /// Timestamps are converted from UTC to local time before the period is chosen, so file
        /// boundaries follow the local clock. Jobs whose FileTimePeriod keys compare equal end up
        /// in one SpecificFileWriteJob.
        /// </summary>
        public IEnumerable<SpecificFileWriteJob> GetRelevantWriteJobs(IEnumerable<LogMessageJob> jobs)
        {
            return
                  jobs.Where(a =>
                      IsMessageRelevantForFile(a.MessageData))
                          .GroupBy(
                      a => GetFileTimePeriod(a.TimeStampUtc.ToLocalTime()),
                      b => b,
                      (scopeId, specificJobs) => new SpecificFileWriteJob (scopeId, specificJobs));
        }

        /// <summary>
        /// Makes up to three attempts and sleeps 200 ms after every failed one, including the last.
        /// If an attempt fails twice and then succeeds, the method returns true after about 400 ms.
        /// If all three fail, the last exception message goes to the diagnosis error and the method
        /// returns false.
        /// </summary>
        public bool WriteNewRows(IEnumerable<string> newRows, FileTimePeriod fileTimePeriod)
        {
            string filePath = GetFilePath(fileTimePeriod);

            string strLastExceptionMessage = null;

            for (int i = 3; i > 0; i--)
            {
                try
                {
                    WriteNewRowsInternal(newRows, filePath);
                    return true;
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    Thread.Sleep(200);

                    strLastExceptionMessage = ex.Message;
                }
            }

            // If the last exception had an empty message, no diagnosis error is raised, although
            // the method still returns false.
            if (!string.IsNullOrEmpty(strLastExceptionMessage))
            {
                MessageDiagnosisHelper.SetGeneralError(m_DiagnosisAccess, "Error while writing to csv " + filePath + " " + strLastExceptionMessage);
            }

            return false;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// This method always has to set the header for the csv file. If no rows are there, only the header will be written.
        /// </summary>
        /// <param name="newRows"></param>
        /// <param name="filePath"></param>
        private void WriteNewRowsInternal(IEnumerable<string> newRows, string filePath)
        {
            // A null row list returns before any file or directory is touched, and m_LastFilePath
            // stays as it was.
            if (newRows == null)
            {
                return;
            }

            if (m_LastFilePath == filePath || File.Exists(filePath))
            {
                // Appending uses UTF-8 without a byte order mark, so none appears in the middle of
                // a file. A new file is written with Encoding.UTF8, which puts a mark at its
                // start.
                File.AppendAllLines(filePath, newRows, new UTF8Encoding(false));
            }
            else
            {
                string directoryPath = Path.GetDirectoryName(filePath);

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // The rows are copied so the header can go in at index 0. An empty row list
                // produces a file that holds only the header.
                List<string> allRows = new List<string>(newRows);
                allRows.Insert(0, GetHeaderRow());

                File.WriteAllLines(filePath, allRows, Encoding.UTF8);
            }

            m_LastFilePath = filePath;
        }

        private string GetHeaderRow()
        {
            // Each header cell is the system text for the key
            // "ApplicationServerStandard.MessageTableColumnType." plus the enum name. The cells
            // are joined with the context culture's list separator, the same separator the data
            // rows are built with.
            List <string> header = new List<string>(m_CsvMessageArchive.Columns.Length);

            foreach (MessageTableColumnType columnId in m_CsvMessageArchive.Columns)
            {
                string columnName = m_CsvFilesContext.DisplayProvider.GetSystemText("ApplicationServerStandard.MessageTableColumnType." + columnId.ToString());
                header.Add(columnName);
            }

            return string.Join(m_CsvFilesContext.CultureInfo.TextInfo.ListSeparator, header);
        }

        private string GetFilePath(FileTimePeriod fileTimePeriod)
        {
            // The file name comes from FileTimePeriod, using the archive's base file name and the
            // "csv" extension. It is then placed under the directory taken from the context.
            string fileName = fileTimePeriod.BuildFileName(m_CsvMessageArchive.GetArchiveBaseFileName(), "csv");
            return (Path.Combine(m_CsvFilesDirectory, fileName));
        }

        private bool IsMessageRelevantForFile(MessageData message)
        {
            return MessageFilterUtilities.IsMatching(m_CsvMessageArchive.MessageFilter, message.MessageClassId, message.MessageGroupId);
        }

        private FileTimePeriod GetFileTimePeriod(DateTime dateTimeLocal)
        {
            return new FileTimePeriod(m_CsvMessageArchive.FileInterval, dateTimeLocal);
        }

        #endregion Private Methods

        #region Nested Types

        /// <summary>
        /// Holds one target file period together with the jobs that belong in it. The jobs are the
        /// group sequence produced by GroupBy.
        /// </summary>
        internal sealed class SpecificFileWriteJob
        {
            public FileTimePeriod FileTimePeriod { get; }
            public IEnumerable<LogMessageJob> WriteJobs { get; }

            public SpecificFileWriteJob(FileTimePeriod fileTimePeriod, IEnumerable<LogMessageJob> writeJobs)
            {
                FileTimePeriod = fileTimePeriod;
                WriteJobs = writeJobs;
            }
        }

        #endregion Nested Types
    }
}
