/*
 * Holds the shared ConnectionSelector's mutex for its whole lifetime: the constructor waits for it
 * and Dispose releases it. Code inside a using block therefore has the selector's connection to
 * itself. A Mutex is owned by the thread that acquired it, so Dispose must run on the constructing
 * thread or ReleaseMutex throws.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Shared;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal sealed class ConnectionAccess : IDisposable
    {
        #region private variables

        private readonly ConnectionSelector m_GlobalConnectionSelector;

        #endregion

        #region Constructors

        public ConnectionAccess([NotNull] ConnectionSelector globalConnectionSelector)
        {
            m_GlobalConnectionSelector = globalConnectionSelector ?? throw new ArgumentNullException(nameof(globalConnectionSelector));
            m_GlobalConnectionSelector.Lock();
        }

        #endregion

        #region Public attributes

        public string ActiveDatabasePath => m_GlobalConnectionSelector.ActiveDatabasePath;


        public FileTimePeriod ActiveDatabaseId => m_GlobalConnectionSelector.ActiveDatabaseId;

        #endregion

        #region Public methods

        public void Dispose()
        {
            m_GlobalConnectionSelector.Unlock();
        }

        /// <summary>
        /// Passes through to the selector, which may switch to the database file for the
        /// timestamp's period.
        /// </summary>
        public SQLite.SQLiteConnection GetConnection(DateTime logTimeStampUtc)
        {
            return m_GlobalConnectionSelector.GetConnection(logTimeStampUtc);
        }

        public SQLite.SQLiteConnection GetActiveConnection()
        {
            return m_GlobalConnectionSelector.GetActiveConnection();
        }

        #endregion
    }
}
