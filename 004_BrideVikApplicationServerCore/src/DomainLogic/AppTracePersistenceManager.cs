/*
 * Logs server start and shutdown to the trace, and saves the trace listener's data both through a
 * timer callback and once more on disposal.
 */
using System;
using System.Threading;
using BrideVik.ApplicationServer.Standard.GlobalActions;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    public sealed class AppTracePersistenceManager : IDisposable
    {
        private readonly AutoSaveTimer m_AutoSaveTimer;

        public AppTracePersistenceManager()
        {
            m_AutoSaveTimer = new AutoSaveTimer(new ThreadStart(Save), true);
            AppTracer.WriteLineInformation("ServerStarted", null, null);
        }

        #region IDisposable implementation

        public void Dispose()
        {
            // Writing the shutdown entry before the final Save lets that save include it.
            AppTracer.WriteLineInformation("ServerShutdown", null, null);
            // The timer is disposed before the last Save.
            m_AutoSaveTimer.Dispose();
            Save();
        }

        #endregion

        public void Save()
        {
            AppTraceListener.Instance.Save();
        }
    }
}
