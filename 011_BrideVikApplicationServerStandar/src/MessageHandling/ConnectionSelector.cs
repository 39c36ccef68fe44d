/*
 * Keeps at most one open SQLite connection to the message archive file for the current period, a
 * year or, with monthly intervals, a year and month. When a timestamp falls outside that period,
 * GetConnection closes the old connection and moves to the matching file. The new connection is
 * opened lazily. A monitor on the instance guards the fields. A Mutex, taken by Lock and released
 * by Unlock (normally through ConnectionAccess), gives one thread exclusive use across several
 * calls.
 */
using System;
using System.IO;
using System.Threading;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Shared;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal sealed class ConnectionSelector : IDisposable
    {
        #region Public methods

        public void Dispose()
        {
            lock (this)
            {
                try
                {
                    m_Connection?.Dispose();
                    m_Connection = null;
                    // After Dispose the mutex is gone, so Lock, Unlock and ForceClose throw
                    // ObjectDisposedException; errors while closing are only traced.
                    m_UsageLock.Dispose();
                }
                catch (Exception e)
                {
                    AppTracer.WriteLine(e);
                }
            }
        }

        /// <summary>Locks this instance.</summary>
        public void Lock()
        {
            m_UsageLock.WaitOne();
        }

        /// <summary>Unlocks this instance.</summary>
        public void Unlock()
        {
            m_UsageLock.ReleaseMutex();
        }

        public string ActiveDatabasePath => m_DatabasePath;


        public FileTimePeriod ActiveDatabaseId
        {
            get
            {
                // Null before the first GetConnection and after ForceClose, when there is no
                // active period.
                if (m_DatabaseYear == null)
                {
                    throw new NotSupportedException();
                }

                // The month is passed even for yearly files, since GetConnection always stores it.
                return new FileTimePeriod(m_DatabaseYear.Value, m_DatabaseMonth);
            }
        }

        /// <summary>Forces to close the database, if any is open.</summary> 
        public void ForceClose()
        {
            // Takes the mutex before the monitor, in the same order as a ConnectionAccess does, so
            // the connection is not closed while a ConnectionAccess on another thread holds it.
            Lock();
            lock (this)
            {
                m_Connection?.Dispose();
                m_DatabaseMonth = null;
                m_DatabaseYear = null;
                m_DatabasePath = null;
                m_Connection = null;
            }
            Unlock();
        }

        /// <summary>Gets the connection.</summary>
        /// <param name="logTimeStampUtc">The log time stamp in UTC.</param>
        /// <returns>SQLiteConnection.</returns>
        public SQLite.SQLiteConnection GetConnection(DateTime logTimeStampUtc)
        {
            lock (this)
            {
                if (!IsTimeScopeValid(logTimeStampUtc))
                {
                    // The mutex and the monitor are both reentrant, so a caller already holding
                    // them through ConnectionAccess does not block on itself here.
                    ForceClose();
                    m_DatabaseYear = logTimeStampUtc.Year;
                    m_DatabaseMonth = logTimeStampUtc.Month;
                    string databaseFileName = ArchiveFileNameUtilities.BuildFileNameForFileSize(m_ArchiveContext.FileInterval, logTimeStampUtc, "Messages", "sqlite");
                    m_DatabasePath = Path.Combine(m_ArchiveContext.MessageArchivesDirectory, databaseFileName);
                }

                return GetConnection();
            }
        }

        /// <summary>Gets the active database connection.</summary>
        /// <returns>SQLiteConnection.</returns>
        public SQLite.SQLiteConnection GetActiveConnection()
        {
            // Read without the lock and never opens a connection; it is null before the first
            // GetConnection and after ForceClose.
            return m_Connection;
        }

        #endregion

        #region Constructors

        public ConnectionSelector([NotNull] SqliteArchiveContext archiveContext)
        {
            m_ArchiveContext = archiveContext ?? throw new ArgumentNullException(nameof(archiveContext));
            m_UsageLock = new Mutex();
        }

        #endregion

        #region private attributes

        private SQLite.SQLiteConnection m_Connection;
        private int? m_DatabaseYear;
        private int? m_DatabaseMonth;
        private string m_DatabasePath;
        private readonly SqliteArchiveContext m_ArchiveContext;
        private readonly Mutex m_UsageLock;

        #endregion

        #region Private methods

        /// <summary>Gets the connection.</summary>
        /// <returns>SQLiteConnection.</returns>
        private SQLite.SQLiteConnection GetConnection()
        {
            lock (this)
            {
                if (m_Connection == null)
                {
                    // Opened on first use after a period change and kept open until ForceClose or
                    // Dispose.
                    m_Connection = SqliteUtilities.Open(m_DatabasePath);
                }

                return m_Connection;
            }
        }

        /// <summary>Check the time is matching the current time scope, the database is used for.</summary> 
        /// <param name="logTimeStampUtc"></param>
        /// <returns><c>true</c> if time is matching, otherwise <c>false</c>.</returns>
        private bool IsTimeScopeValid(DateTime logTimeStampUtc)
        {
            // A null year never equals a year, so the first call always picks a new file. With
            // Monthly intervals, a file opened for month 5 is invalid for a timestamp in month 6
            // of the same year. With any other interval only the year is compared.
            if (m_DatabaseYear != logTimeStampUtc.Year)
            {
                return false;
            }

            if (m_ArchiveContext.FileInterval == MessageArchiveFileInterval.Monthly)
            {
                if (m_DatabaseMonth != logTimeStampUtc.Month)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
