/*
 * Runs a caller-supplied save method on a repeating timer whose interval is fifteen minutes plus a
 * random number of whole seconds chosen once at construction. Each tick starts a new thread, so
 * the timer thread never waits on the save, and Dispose stops the timer.
 */
using System;
using System.Threading;
using System.Timers;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public sealed class AutoSaveTimer : IDisposable
    {
        private const int m_DefaultAutoSaveInMinutes = 15;
        private readonly ThreadStart m_AutoSaveMethod;
        private System.Timers.Timer m_Timer;
        private readonly bool m_CatchExceptions;

        public AutoSaveTimer(ThreadStart autoSaveMethod) : this(autoSaveMethod, true)
        {

        }

        public AutoSaveTimer(ThreadStart autoSaveMethod, bool catchExceptions)
        {
            m_CatchExceptions = catchExceptions;
            m_AutoSaveMethod = autoSaveMethod;

            // first trigger gets a random delay (between default and +30 seconds) to avoid all systems writing at the same time when run at the same time for some strange reason (update etc)
            var random = new Random();
            // Next(0, 30) returns 0 to 29, so the spread stays under half a minute.
            var secondsDelay = random.Next(0, 30);

            // Example: a delay of 12 gives (15 * 60 + 12) * 1000 = 912000 ms, and with AutoReset
            // this same interval repeats on every tick, not only the first.
            int autoSaveTimeInMilliseconds = (m_DefaultAutoSaveInMinutes * 60 + secondsDelay) * 1000;
            m_Timer = new System.Timers.Timer(autoSaveTimeInMilliseconds);
            m_Timer.Elapsed += m_Timer_Elapsed;
            m_Timer.AutoReset = true;
            m_Timer.Start();
        }

        #region IDisposable

        public void Dispose()
        {
            // The null check makes repeated Dispose calls harmless.
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        #endregion

        private void m_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var thread = new Thread(() => {
                // When catchExceptions is false, an exception from the save method is not caught
                // on the worker thread.
                if(m_CatchExceptions)
                {
                    try
                    {
                        m_AutoSaveMethod();
                    }
                    catch(Exception){}
                }
                else
                {
                    m_AutoSaveMethod();
                }
            });
            thread.Start();
        }
    }
}
