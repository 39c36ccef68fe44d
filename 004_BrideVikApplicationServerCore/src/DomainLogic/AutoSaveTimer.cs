/*
 * Runs a caller-supplied save delegate on a fixed schedule. A System.Threading.Timer created in
 * the constructor fires every 15 minutes, and each tick starts a new thread that calls the
 * delegate, optionally swallowing its exceptions. Dispose stops further ticks.
 */
using System;
using System.Threading;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
    public sealed class AutoSaveTimer : IDisposable
    {
        private const int m_DefaultAutoSaveInMinutes = 15;
        private readonly ThreadStart m_AutoSaveMethod;
        private Timer m_Timer;
        private readonly bool m_CatchExceptions;

        public AutoSaveTimer(ThreadStart autoSaveMethod, bool catchExceptions)
        {
            this.m_CatchExceptions = catchExceptions;
            this.m_AutoSaveMethod = autoSaveMethod;


            // Due time and period are both 15 * 60 * 1000 = 900000 ms, so the first save runs 15
            // minutes after construction, not at once.
            this.m_Timer = new Timer(this.autoSave_Tick, null, (m_DefaultAutoSaveInMinutes * 60 * 1000), (m_DefaultAutoSaveInMinutes * 60 * 1000));
        }

        public void Dispose()
        {
            if (m_Timer != null)
            {
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        private void autoSave_Tick(object state)
        {
            // The timer callback only starts the thread and returns, so the save runs outside the
            // timer's callback.
            Thread autoSaveThread = new Thread(() =>
            {
                if (this.m_CatchExceptions)
                {
                    try
                    {
                        this.m_AutoSaveMethod();
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    this.m_AutoSaveMethod();
                }
            });

            autoSaveThread.Start();
        }
    }
}
