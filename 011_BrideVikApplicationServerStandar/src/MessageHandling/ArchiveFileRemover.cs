/*
 * Deletes expired message archive files on a timer. The constructor snapshots the archives and
 * starts a timer that fires immediately and then once a day. Each tick lists the files of every
 * archive in one directory and works out when each file's period ended from its name. It then
 * deletes the files idle longer than the archive's configured number of months. Errors are traced
 * and swallowed at each level, so one bad file does not stop the rest, and only yearly and monthly
 * files can ever be deleted.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading;

  using BrideVik.ApplicationServer.Interfaces;
  using BrideVik.ApplicationServer.Standard.Annotations;

  internal sealed class ArchiveFileRemover : IDisposable
  {
    private readonly List<MessageArchive> m_Archives;
    private readonly string m_Dictionary;
    private readonly string m_FileExtension;
    private readonly Timer m_Timer;
    private volatile bool m_IsDisposed;

    public ArchiveFileRemover([NotNull] string directory, [NotNull] string fileExtension, IEnumerable<MessageArchive> archives)
    {
      if (archives == null)
      {
        throw new ArgumentNullException(nameof(archives));
      }

      // ToList copies the sequence, so later changes to the caller's collection are not seen by
      // the timer.
      m_Archives = archives.ToList();
      m_Dictionary = directory ?? throw new ArgumentNullException(nameof(directory));
      m_FileExtension = fileExtension ?? throw new ArgumentNullException(nameof(fileExtension));
      m_Timer = new Timer(TimerFunc, null, TimeSpan.Zero, TimeSpan.FromDays(1));
    }

    public void Dispose()
    {
      m_Timer.Dispose();
      // The callback checks this flag, so a tick already queued when the timer is disposed returns
      // without touching files.
      m_IsDisposed = true;
    }

    private void TimerFunc(object state)
    {
      if (m_IsDisposed)
      {
        return;
      }

      try
      {
        foreach (var archive in m_Archives)
        {
          RemoveOldFiles(archive);
        }
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
      }
    }

    private void RemoveOldFiles(MessageArchive archive)
    {
      // Continuous archives, and archives with deletion disabled, are left untouched.
      if (archive.FileInterval == MessageArchiveFileInterval.Continuous || !archive.IsDeleteFileAfterIdleInMonthsEnabled)
      {
        return; // do not delete continuous archive files and if archive file is deletion is disabled
      }

      var now = DateTime.Now;

      foreach (var archiveFile in this.GetAllArchiveFiles(archive))
      {
        try
        {
          var finishedDate = archiveFile.Item2;
          var diff = now.Subtract(finishedDate);
          // Whole days are divided by the mean month length. For example, 100 idle days give about
          // 3.29 months, which exceeds a limit of 3 but not a limit of 4.
          var idleMonths = diff.Days / 30.436875; // average length of a month
          if (idleMonths > archive.DeleteFileAfterIdleInMonths)
          {
            this.TryRemoveFile(archiveFile.Item1);
          }
        }
        catch (Exception e)
        {
          AppTracer.WriteLine(e);
        }
      }
    }

    private void TryRemoveFile(string filePath)
    {
      try
      {
        File.Delete(filePath);
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
      }
    }

    private IEnumerable<Tuple<string, DateTime>> GetAllArchiveFiles(MessageArchive archive)
    {
      try
      {
        var archiveFiles = new List<Tuple<string, DateTime>>();

        if (Directory.Exists(m_Dictionary))
        {
          // The pattern accepts any prefix before the archive base name and extension. The
          // stricter name check happens in GetFinishedDateNull.
          var files = Directory.GetFiles(m_Dictionary, "*" + ArchiveFileNameUtilities.GetArchiveBaseFileName(archive) + "." + m_FileExtension);
          foreach (var file in files)
          {
            var fileName = Path.GetFileName(file);
            var finishedDate = this.GetFinishedDateNull(fileName, archive);
            // Files whose names do not parse to a finished date are skipped rather than deleted.
            if (finishedDate != null)
            {
              archiveFiles.Add(new Tuple<string, DateTime>(file, finishedDate.Value));
            }
          }
        }

        return archiveFiles;
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
      }

      return new List<Tuple<string, DateTime>>();
    }

    /// <summary>
    /// Returns the moment the file's period ended. For a yearly file of year Y this is January 1 of
    /// Y+1. For a monthly file of March it is the 31st plus one day, i.e. the first of April. Other
    /// intervals, continuous periods, non-matching names and exceptions all yield null.
    /// </summary>
    private DateTime? GetFinishedDateNull(string fileName, MessageArchive archive)
    {
      try
      {
        if (ArchiveFileNameUtilities.IsSpecificArchiveFile(fileName, archive.FileInterval, ArchiveFileNameUtilities.GetArchiveBaseFileName(archive), m_FileExtension))
        {
          var nullableFileTimePeriod = ArchiveFileNameUtilities.GetTimePeriodOrNull(archive.FileInterval, fileName);
          if (nullableFileTimePeriod != null)
          {
            var fileTimePeriod = nullableFileTimePeriod.Value;
            if (!fileTimePeriod.IsContinuous)
            {
              switch (archive.FileInterval)
              {
                case MessageArchiveFileInterval.Yearly:
                  return new DateTime(fileTimePeriod.Year.Value + 1, 1, 1);
                case MessageArchiveFileInterval.Monthly:
                  var year = fileTimePeriod.Year.Value;
                  var month = fileTimePeriod.Month.Value;
                  var finishedDate = new DateTime(year, month, DateTime.DaysInMonth(fileTimePeriod.Year.Value, fileTimePeriod.Month.Value));
                  finishedDate = finishedDate.AddDays(1);
                  return finishedDate;
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
      }

      return default(DateTime?);
    }
  }
}
