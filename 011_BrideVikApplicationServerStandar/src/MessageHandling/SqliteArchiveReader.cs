/*
 * Reads archived messages from the per-period SQLite files in the archives directory. The
 * constructor ensures the directory exists, subscribes to DatabaseNotifier so the file list is
 * rebuilt whenever a database is created, then builds that list sorted newest first. ReadMessages
 * walks files newest first, skipping those outside the filter's date range, takes matching
 * messages newest first until maxCount rows are gathered, then reverses them to oldest first.
 * Reads and list rebuilds both lock on the instance, and Dispose drops the subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using SQLite;
using NotNullAttribute = BrideVik.ApplicationServer.Standard.Annotations.NotNullAttribute;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  internal sealed class SqliteArchiveReader : IDisposable
  {
    #region Constants and fields

    private readonly SqliteArchiveContext m_ArchiveContext;
    /// <summary>
    /// Replaced by a new list on every rebuild, never cleared in place, so a read already
    /// enumerating the old list is not disturbed.
    /// </summary>
    private List<DatabaseInfo> m_AvailableDatabasesSortedDescending;
    private readonly IConnectionAccessFactory m_ConnectionAccessFactory;
    private readonly IDiagnosisAccess m_DiagnosisAccess;

    #endregion

    #region Constructors and destructors

    public SqliteArchiveReader(
      [NotNull] SqliteArchiveContext archiveContext,
      [NotNull] IConnectionAccessFactory connectionAccessFactory,
      IDiagnosisAccess diagnosisAccess)
    {
      this.m_ArchiveContext = archiveContext ?? throw new ArgumentNullException(nameof(archiveContext));
      this.m_ConnectionAccessFactory = connectionAccessFactory ?? throw new ArgumentNullException(nameof(connectionAccessFactory));
      this.m_DiagnosisAccess = diagnosisAccess;

      var directoryPath = archiveContext.MessageArchivesDirectory;
      // A failure here is traced and reported to diagnosis, not rethrown; the following list
      // rebuild then reports its own error and leaves the list empty.
      try
      {
        if (!Directory.Exists(directoryPath))
        {
          Directory.CreateDirectory(directoryPath);
        }
      }
      catch (Exception error)
      {
        AppTracer.WriteLine(error);
        MessageDiagnosisHelper.SetGeneralError(this.m_DiagnosisAccess, "Error creating directory " + directoryPath + ". " + error.Message);
      }

      // The singleton holds this handler until Dispose removes it, which keeps the reader
      // reachable meanwhile.
      DatabaseNotifier.Instance.DatabaseAdded += Instance_DatabaseAdded;
      ResetAvailableDatabasesList();
    }

    #endregion

    #region Methods

    #region IDisposable Members

    public void Dispose()
    {
      DatabaseNotifier.Instance.DatabaseAdded -= Instance_DatabaseAdded;
    }

    #endregion

    [NotNull]
    public List<DataTableRowHolder> ReadMessages(ArchivedMessageFilter archivedMessageFilter, int maxCount)
    {
      lock (this)
      {
        var resultRows = new List<DataTableRowHolder>();
        IEnumerable<DatabaseInfo> useDatabaseInfos;
        // HasFilters is also true for class or group filters alone; then DateTimeFilter is null
        // and every file passes the interval check.
        if (archivedMessageFilter != null && archivedMessageFilter.HasFilters)
        {
          useDatabaseInfos = this.m_AvailableDatabasesSortedDescending.Where(a => IsDatabaseWithinTimeInterval(archivedMessageFilter.DateTimeFilter, a)).ToList();
        }
        else
        {
          useDatabaseInfos = this.m_AvailableDatabasesSortedDescending;
        }

        using (var connectionAccess = this.m_ConnectionAccessFactory.Create())
        {
          foreach (var databaseInfo in useDatabaseInfos)
          {
            try
            {
              SQLiteConnection connection;
              var closeConnection = true;
              // The active database belongs to connectionAccess, so its connection is reused and
              // left open; other files are opened here and closed below.
              if (databaseInfo.FilePath == connectionAccess.ActiveDatabasePath)
              {
                connection = connectionAccess.GetActiveConnection();
                closeConnection = false;
              }
              else
              {
                // Open can create a new table and raise DatabaseAdded, which rebuilds the list on
                // this same thread; the reentrant lock allows that. If Open returns null, the read
                // throws and the catch below skips that file.
                connection = SqliteUtilities.Open(databaseInfo.FilePath);
              }
              try
              {
                // Example: maxCount 100 with 70 rows gathered lets this file contribute at most
                // 30.
                var maxRowCountInDatabase = maxCount - resultRows.Count;
                var messages = ReadMessagesInternal(connection, archivedMessageFilter, maxRowCountInDatabase);
                resultRows.AddRange(GetDataTableRows(messages, databaseInfo.Id));
              }
              finally
              {
                if (closeConnection)
                {
                  connection.Close();
                }
              }

              // Once enough rows are gathered, older files are not opened.
              if (resultRows.Count >= maxCount)
              {
                break;
              }
            }
            catch (Exception error)
            {
              // A failing file is traced and reported, and the loop goes on with the next, older
              // file.
              AppTracer.WriteLine(error);
              MessageDiagnosisHelper.SetGeneralError(this.m_DiagnosisAccess, "Error while reading messages: " + error.Message);
            }
          }
        }

        // Rows were gathered newest first, both across and within files; reversing gives oldest
        // first, with the newest row last.
        resultRows.Reverse();

        return resultRows;
      }
    }

    [NotNull]
    private List<Message> ReadMessagesInternal(
      SQLiteConnection connection,
      ArchivedMessageFilter filter,
      int maxCount)
    {
      // Loads the whole table into memory before filtering, so the row limit is applied only after
      // every row has been read. Without a filter every row matches.
      return connection.Table<Message>()
        .OrderByDescending(b => b.Id).ToArray()
        .Where(a => filter == null || filter.IsMessageMatching(a)).Take(maxCount).ToList();
    }

    /// <summary>
    /// Works at file granularity only: days and times are ignored. Year appears nullable; a lifted
    /// comparison with a null year is false, so such a file is excluded.
    /// </summary>
    private bool IsDatabaseWithinTimeInterval(DateTimeFilter dateTimeFilter, DatabaseInfo databaseInfo)
    {
      if (dateTimeFilter == null) return true;

      // Example with range 2023-11-15 to 2024-02-03: monthly files 2023-11 through 2024-02 pass,
      // 2023-10 and 2024-03 fail. With yearly files, 2023 and 2024 pass, since months are checked
      // only for the monthly interval.
      if (databaseInfo.Id.Year >= dateTimeFilter.FromUtc.Year &&
          databaseInfo.Id.Year <= dateTimeFilter.ToUtc.Year)
      {
        if (this.m_ArchiveContext.FileInterval == MessageArchiveFileInterval.Monthly)
        {
          if (databaseInfo.Id.Year == dateTimeFilter.FromUtc.Year)
          {
            if (databaseInfo.Id.Month < dateTimeFilter.FromUtc.Month)
            {
              return false;
            }
          }

          if (databaseInfo.Id.Year == dateTimeFilter.ToUtc.Year)
          {
            if (databaseInfo.Id.Month > dateTimeFilter.ToUtc.Month)
            {
              return false;
            }
          }
        }

        return true;
      }

      return false;
    }

    private void Instance_DatabaseAdded(object sender, EventArgs e)
    {
      ResetAvailableDatabasesList();
    }

    private void ResetAvailableDatabasesList()
    {
      lock (this)
      {
        this.m_AvailableDatabasesSortedDescending = new List<DatabaseInfo>();
        try
        {
          // Only names ending in the database suffix are considered, and a name the period parser
          // can't read yields null and is skipped.
          var allFiles = Directory.GetFiles(this.m_ArchiveContext.MessageArchivesDirectory, "*" + SqliteUtilities.DatabaseFileNameSuffix);
          foreach (var file in allFiles)
          {
            try
            {
              var fileName = Path.GetFileName(file);
              var id = ArchiveFileNameUtilities.GetTimePeriodOrNull(this.m_ArchiveContext.FileInterval, fileName);
              if (id != null)
              {
                this.m_AvailableDatabasesSortedDescending.Add(new DatabaseInfo(id.Value, file));
              }
            }
            catch (Exception error)
            {
              AppTracer.WriteLine(error);
              MessageDiagnosisHelper.SetGeneralError(this.m_DiagnosisAccess, "Error while reseting database list. " + error.Message);
            }
          }
        }
        catch (Exception error)
        {
          AppTracer.WriteLine(error);
          MessageDiagnosisHelper.SetGeneralError(this.m_DiagnosisAccess, "Error while reseting database list. " + error.Message);
        }

        // The parameters are swapped in the lambda so the order is descending: higher year first,
        // then higher month within a year. Months are compared only when both are present, and a
        // null year counts as 0 and sorts last.
        this.m_AvailableDatabasesSortedDescending.Sort((t2, t1) =>
        {
          var resultOrder = t1.Id.Year.GetValueOrDefault().CompareTo(t2.Id.Year.GetValueOrDefault());
          if (resultOrder == 0)
          {
            if (t1.Id.Month != null && t2.Id.Month != null)
            {
              resultOrder = t1.Id.Month.Value.CompareTo(t2.Id.Month.Value);
            }
          }

          return resultOrder;
        });
      }
    }

    private static IEnumerable<DataTableRowHolder> GetDataTableRows(IEnumerable<Message> messages, FileTimePeriod databaseId)
    {
      // A null sequence yields no rows.
      if (messages == null) return Array.Empty<DataTableRowHolder>();

      var result = new List<DataTableRowHolder>();
      foreach (var message in messages)
      {
        // Combines the file's year and month with the row's own Id into the row's long id.
        var longId = UniqueRowId.GetLongId(databaseId.Year, databaseId.Month, message.Id);
        result.Add(new DataTableRowHolder(longId, message.GetTableRowData(longId)));
      }

      return result;
    }

    #endregion
  }
}
