/*
 * Writes archive-relevant log message events into SQLite on a background task. The event handler
 * turns each event into a WriteJob on a BlockingCollection, and a long-running task takes jobs one
 * at a time, inserts each into the database chosen by its timestamp, raises MessageAdded with that
 * database's period and records timing and error diagnosis. Dispose unsubscribes and completes the
 * queue, so the loop drains the remaining jobs, ends and disposes the collection. The instance
 * lock guards the disposing flag with queue additions, and each insert with its event.
 */
using System;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.Annotations;
using System.Collections.Concurrent;
using SQLite;
using NotNullAttribute = BrideVik.ApplicationServer.Standard.Annotations.NotNullAttribute;
using System.Threading.Tasks;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.Shared.Portable;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  internal sealed class SqliteArchiveWriter : IDisposable
  {
    #region Constants and fields

    private readonly BlockingCollection<WriteJob> m_WriteJobs;
    private readonly IConnectionAccessFactory m_ConnectionAccessFactory;
    private readonly ILogMessageEventNotifier m_LogMessageEventNotifier;
    private readonly ArchiveFileRemover m_ArchiveFileRemover;
    private readonly IDiagnosisAccess m_DiagnosisAccess;
    private readonly Task m_LoopTask;
    /// <summary>
    /// Volatile because the loop thread reads it without taking the lock.
    /// </summary>
    private volatile bool m_IsDisposing;

    #endregion

    #region Events

    public event EventHandler<MessageAddedEventArgs> MessageAdded;

    #endregion

    #region Constructors and destructors

    public SqliteArchiveWriter(
      [NotNull] ActualMessagesCollection actualMessages,
      [NotNull] IConnectionAccessFactory connectionAccessFactory,
      [NotNull] SqliteArchiveContext sqliteArchiveContext,
      [NotNull] IDiagnosisAccess diagnosisAccess)
    {
      if (sqliteArchiveContext == null) throw new ArgumentNullException(nameof(sqliteArchiveContext));

      this.m_LogMessageEventNotifier = actualMessages ?? throw new ArgumentNullException(nameof(actualMessages));
      this.m_ConnectionAccessFactory = connectionAccessFactory ?? throw new ArgumentNullException(nameof(connectionAccessFactory));
      this.m_DiagnosisAccess = diagnosisAccess ?? throw new ArgumentNullException(nameof(diagnosisAccess));
      this.m_WriteJobs = new BlockingCollection<WriteJob>();

      // Events arriving before the loop task runs are queued and handled once it starts.
      this.m_LogMessageEventNotifier.LogMessageEventOccurred += M_ActualMessages_LogMessageEventOccurred;
      this.m_LoopTask = WriteLoopAsync();

      // The remover is disposed first in Dispose, before the queue is completed.
      this.m_ArchiveFileRemover = new ArchiveFileRemover(sqliteArchiveContext.MessageArchivesDirectory, SqliteUtilities.DatabaseFileExtension, new[] { sqliteArchiveContext.SystemArchive });
    }

    #endregion

    #region Methods

    #region IDisposable Members

    public void Dispose()
    {
      this.m_ArchiveFileRemover.Dispose();
      this.m_LogMessageEventNotifier.LogMessageEventOccurred -= M_ActualMessages_LogMessageEventOccurred;

      // Setting the flag and completing the queue under the handler's lock means no Add can follow
      // CompleteAdding, which would throw InvalidOperationException.
      lock (this)
      {
        this.m_IsDisposing = true;
        this.m_WriteJobs.CompleteAdding();
      }
    }

    #endregion

    private void M_ActualMessages_LogMessageEventOccurred(object sender, LogMessageEventOccurredEventArgs e)
    {
      lock (this)
      {
        // Events that are not archive-relevant are dropped, and after disposal every event is
        // dropped.
        if (!this.m_IsDisposing && e.IsArchiveRelevant())
        {
          this.m_WriteJobs.Add(new WriteJob(e));
        }
      }
    }

    /// <summary>
    /// Starts a task which handles write jobs one by one.
    /// </summary>
    private Task WriteLoopAsync()
    {
      return Task.Factory.StartNew(() =>
      {
        try
        {
        // The inner foreach blocks while waiting for jobs and ends only when adding is complete
        // and the queue is empty; the flag is then set, so the while exits.
        while (!this.m_IsDisposing)
        {
          foreach (var writeJob in this.m_WriteJobs.GetConsumingEnumerable())
          {
            AddToDatabase(writeJob);
          }
        }
        }
        catch (Exception error)
        {
          AppTracer.WriteLine(error);
          MessageDiagnosisHelper.SetGeneralError(this.m_DiagnosisAccess, error.Message);
        }
        // Reached only after the loop ends, so the collection is disposed once nothing more can be
        // added.
        this.m_WriteJobs.Dispose();
      }, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
    }

    private void AddToDatabase(WriteJob writeJob)
    {
      var stopWatch = new DiagnosisStopWatch();
      string errorText = null;

      try
      {
        // While an insert holds this lock, the event handler waits before it can queue the next
        // job.
        lock (this)
        {
          var message = writeJob.Message;
          FileTimePeriod databaseId;
          using (var connectionAccess = this.m_ConnectionAccessFactory.Create())
          {
            // The connection is chosen from the job's UTC timestamp, and ActiveDatabaseId read
            // after it names that file's period.
            var database = connectionAccess.GetConnection(writeJob.TimeStampUtc);
            databaseId = connectionAccess.ActiveDatabaseId;

            try
            {
              // An insert failure is only traced and recorded as the error text, and MessageAdded
              // is still raised for the message.
              database.Insert(message);
            }
            catch (Exception error)
            {
              AppTracer.WriteLine(error);
              errorText = error.Message;
            }
          }

          // Handlers run on the writer thread while the lock is held.
          MessageAdded?.Invoke(this, new MessageAddedEventArgs(message, databaseId));
        }
      }
      catch (Exception error)
      {
        AppTracer.WriteLine(error);
        // Covers failures outside the insert, such as creating the connection access or a throwing
        // MessageAdded handler.
        errorText = "Save Error: " + error.Message;
      }

      // Diagnosis is written for every job; the elapsed time includes waiting for the lock and
      // running MessageAdded handlers.
      SetArchiveSaveDiagnosis(this.m_DiagnosisAccess, stopWatch.GetElapsedTimeInMilliseconds(), errorText);
    }

    private static void SetArchiveSaveDiagnosis(IDiagnosisAccess diagnosisAccess, long elapsedTimeInMilliseconds, string errorText)
    {
      if (diagnosisAccess == null) return;

      var messageSystemObject = diagnosisAccess.GetRootObject(DiagnosisObjectType.MessageSystem, null);

      var hasError = !string.IsNullOrEmpty(errorText);
      // Local time, unlike the UTC message timestamps.
      var timeStamp = DateTime.Now;
      lock (messageSystemObject)
      {
        // Error text and the active error are set only on failure; a later success leaves them as
        // they were.
        if (hasError)
        {
          messageSystemObject.SetPropertyValue((int)MessageSystemPropertyIdType.ArchiveSaveLastErrorText, timeStamp, errorText);
          diagnosisAccess.ErrorLogItemManager.RegisterActiveError(DiagnosisObjectType.MessageSystem, null, (int)MessageSystemPropertyIdType.ArchiveSaveLastErrorText, errorText);
        }
        messageSystemObject.SetMinMaxTimeProperties(MessageSystemPropertyIdType.ArchiveSaveMinTime, MessageSystemPropertyIdType.ArchiveSaveMaxTime, timeStamp, elapsedTimeInMilliseconds);
        messageSystemObject.SetPropertyValue((int)MessageSystemPropertyIdType.ArchiveSaveLastTime, timeStamp, elapsedTimeInMilliseconds);
      }
    }

    #endregion

    /// <summary>
    /// Defines the data package for MessageAdded event listeners.
    /// </summary>
    public sealed class MessageAddedEventArgs
    {
      #region Properties

      public Message Message { get; }

      public FileTimePeriod DatabaseId { get; }

      #endregion

      #region Constructors and destructors

      public MessageAddedEventArgs([NotNull] Message message, FileTimePeriod databaseId)
      {
        this.Message = message ?? throw new ArgumentNullException(nameof(message));
        this.DatabaseId = databaseId;
      }

      #endregion
    }

    /// <summary>
    /// Snapshot of one event, built on the event thread so the writer thread works on fixed values.
    /// </summary>
    private class WriteJob
    {
      #region Properties

      public Message Message { get; }

      public DateTime TimeStampUtc { get; }

      #endregion

      #region Constructors and destructors

      public WriteJob([NotNull] LogMessageEventOccurredEventArgs logEventArgs)
      {
        if (logEventArgs == null) throw new ArgumentNullException(nameof(logEventArgs));

        this.TimeStampUtc = logEventArgs.DateTimeUtc;
        // The stored timestamp is the event's UTC time, and the state is Cleared or Active from
        // IsCleared.
        this.Message = new Message
        {
          TimeStamp = this.TimeStampUtc,
          MessageId = logEventArgs.MessageData.MessageId,
          MessageParameters = MessageDataPointsUtilities.BuildMessageTextParameters(logEventArgs.RawMessageTextParameters),
          MessageState = logEventArgs.IsCleared ? (int)MessageStateType.Cleared : (int)MessageStateType.Active,
          IsAcknowledged = logEventArgs.IsAcknowledged,
          AcknowledgedBy = logEventArgs.AcknowledgedBy,
          Context = logEventArgs.Context
        };
      }

      #endregion
    }
  }
}
