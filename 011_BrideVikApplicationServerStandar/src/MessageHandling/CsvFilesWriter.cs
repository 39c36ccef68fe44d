/*
 * Turns log message events into rows appended to CSV archive files, on one long-running background
 * task. The event handler queues CSV-relevant events into a BlockingCollection under a lock.
 * WriteLoopAsync drains the queue and gathers jobs until the queue is momentarily empty. It then
 * gives that batch to each CsvFileWriter, which splits it by file period, and builds each row from
 * the context's display provider and culture. Dispose unsubscribes, sets m_IsDisposing and
 * completes adding, which ends the consuming enumeration; the task then disposes the collection.
 * An ArchiveFileRemover is created over the same directory and archives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.CsvFilesWriter;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal sealed class CsvFilesWriter : IDisposable
    {
        private readonly List<CsvFileWriter> m_CsvFileWriters; 
        private readonly ILogMessageEventNotifier m_LogMessageEventNotifier;
        private readonly BlockingCollection<LogMessageJob> m_WriteJobs;
        private readonly Task m_LoopTask;
        private readonly CsvFilesArchiveContext m_CsvFilesContext;
        private readonly ArchiveFileRemover m_ArchiveFileRemover;
        /// <summary>
        /// Set only in Dispose, inside the same lock the event handler uses, so no job is added
        /// after CompleteAdding. BlockingCollection throws on an Add after CompleteAdding. The loop
        /// thread also reads this flag to stop writing part way through a batch.
        /// </summary>
        private bool m_IsDisposing = false;

        public CsvFilesWriter([NotNull] CsvFilesArchiveContext csvFilesContext,[NotNull] ActualMessagesCollection actualMessages, IDiagnosisAccess diagnosisAccess)
        {
            if (actualMessages == null)
            {
                throw new ArgumentNullException(nameof(actualMessages));
            }

            m_CsvFilesContext = csvFilesContext ?? throw new ArgumentNullException(nameof(csvFilesContext));
            m_LogMessageEventNotifier = actualMessages ?? throw new ArgumentNullException(nameof(actualMessages));
            m_WriteJobs = new BlockingCollection<LogMessageJob>();

            m_CsvFileWriters = new List<CsvFileWriter>();

            if (csvFilesContext.CsvFileArchives != null)
            {
                foreach (MessageArchive csvMessageArchive in csvFilesContext.CsvFileArchives)
                {
                    // Archives that are null or fail the column check in IsValid get no writer, so
                    // their messages are silently not written.
                    if (IsValid(csvMessageArchive))
                    {
                        m_CsvFileWriters.Add(new CsvFileWriter(csvFilesContext, csvMessageArchive, diagnosisAccess));
                    }
                }
            }

            // The handler is attached before the loop task starts. Events raised in between stay
            // queued until the loop consumes them.
            m_LogMessageEventNotifier.LogMessageEventOccurred += M_ActualMessages_LogMessageEventOccurred;

            m_LoopTask = WriteLoopAsync();
            m_ArchiveFileRemover = new ArchiveFileRemover(csvFilesContext.CsvFilesDirectory, "csv", m_CsvFilesContext.CsvFileArchives);
        }

        public void Dispose()
        {
            m_ArchiveFileRemover.Dispose();
            m_LogMessageEventNotifier.LogMessageEventOccurred -= M_ActualMessages_LogMessageEventOccurred;

            // Taking the lock waits for any handler call that is adding a job to finish before
            // adding is completed.
            lock (this)
            {
                m_IsDisposing = true;
                m_WriteJobs.CompleteAdding();
            }
        }

        #region Private Methods

        private void M_ActualMessages_LogMessageEventOccurred(object sender, LogMessageEventOccurredEventArgs e)
        {
            lock (this)
            {
                if (!m_IsDisposing && e.IsCsvRelevant())
                {
                    m_WriteJobs.Add(new LogMessageJob(e));
                }
            }
        }

        private Task WriteLoopAsync()
        {
            return Task.Factory.StartNew(
              () =>
              {
                  try
                  {
                      // After CompleteAdding the consuming enumeration ends once the queue is
                      // empty. This check then finds the flag set and leaves the loop.
                      while (!m_IsDisposing)
                      {
                          List<LogMessageJob> allRelevantWriteJobs = new List<LogMessageJob>();

                          // Blocks until a job arrives or adding is completed. A job is added to
                          // the batch, and the batch is written only when the queue is empty right
                          // after the take. For example, three events queued in quick succession
                          // usually become one batch and one write per file.
                          foreach (LogMessageJob newLogMessageJob in m_WriteJobs.GetConsumingEnumerable())
                          {
                              allRelevantWriteJobs.Add(newLogMessageJob);

                              if (m_WriteJobs.Count <= 0)
                              {
                                  foreach (CsvFileWriter csvFileWriter in m_CsvFileWriters)
                                  {
                                      // When disposal starts, the remaining writers and periods
                                      // are skipped. The Clear below then drops the unwritten jobs
                                      // in the batch.
                                      if (m_IsDisposing)
                                      {
                                          break;
                                      }

                                      CsvFileWriter.SpecificFileWriteJob[] relevantJobs =
                                         csvFileWriter.GetRelevantWriteJobs(allRelevantWriteJobs).ToArray();

                                      if (relevantJobs.Any())
                                      {
                                          foreach (CsvFileWriter.SpecificFileWriteJob job in relevantJobs)
                                          {
                                              if (m_IsDisposing)
                                              {
                                                  break;
                                              }

                                              IEnumerable<string> newRows = CreateNewRows(job.WriteJobs, csvFileWriter.Columns);

                                              // Retries and diagnosis reporting happen inside
                                              // WriteNewRows. Its true or false result is not used
                                              // here.
                                              csvFileWriter.WriteNewRows(newRows, job.FileTimePeriod);
                                          }
                                      }
                                  }

                                  // The batch is cleared after every writer has had its turn. Each
                                  // writer filters the same list for itself.
                                  allRelevantWriteJobs.Clear();
                              }
                          }
                      }
                  }
                  catch (Exception ex)
                  {
                      AppTracer.WriteLine(ex);
                  }

                  // The collection is disposed on the loop thread once consuming has stopped,
                  // whether the loop ended normally or by an exception.
                  m_WriteJobs.Dispose();
              },
              CancellationToken.None,
              TaskCreationOptions.LongRunning,
              TaskScheduler.Default);
        }

        /// <summary>
        /// Produces one row per job in the jobs' order. The culture is read from the context once
        /// per call.
        /// </summary>
        private IEnumerable<string> CreateNewRows(IEnumerable<LogMessageJob> relevantJobs, IEnumerable<MessageTableColumnType> columns)
        {
            List<string> newRows = new List<string>();

            foreach (LogMessageJob job in relevantJobs)
            {
                newRows.Add(CreateNewRow(job, columns, m_CsvFilesContext.CultureInfo));
            }

            return newRows;
        }

        private string CreateNewRow(LogMessageJob job, IEnumerable<MessageTableColumnType> columns, System.Globalization.CultureInfo cultureInfo)
        {
             // The separator is read from the context again for each row, so a culture change
             // takes effect on the next row.
             string listSeparator = m_CsvFilesContext.CultureInfo.TextInfo.ListSeparator;

            List<string> columnValuesForExport = new List<string>();

            foreach (MessageTableColumnType columnId in columns)
            {
                string formattedValue = m_CsvFilesContext.DisplayProvider.GetFormattedColumnValue(job, columnId, cultureInfo);
                columnValuesForExport.Add(GetCsvPreaparedValue(formattedValue, listSeparator));
            }

            return string.Join(listSeparator, columnValuesForExport);
        }

        /// <summary>
        /// The formatted value goes through the quoting helper with the current separator first,
        /// and then through the new-line helper.
        /// </summary>
        private string GetCsvPreaparedValue(string value, string listSeparator)
        {
            return CsvExportUtilities.GetValueWithoutNewLine(CsvExportUtilities.GetCsvQuotedValue(value, listSeparator));
        }

        /// <summary>
        /// An archive counts as valid only when it is not null and AnyAllowNull reports columns on
        /// it.
        /// </summary>
        private static bool IsValid(MessageArchive csvFileArchive)
        {
            if (csvFileArchive == null)
            {
                return false;
            }
            if (!csvFileArchive.Columns.AnyAllowNull())
            {
                return false;
            }

            return true;
        }

        #endregion Private Methods
    }
}
