using System;
using System.Threading;

namespace BrideVik.ApplicationServer.Standard
{
    /// <summary>
    /// Lets many readers in at once (<see cref="CreateLock"/>) and makes <see cref="Dispose"/> wait
    /// (up to the timeout) until they are out. After disposal a lock is still handed out, so the
    /// caller can check its own disposed flag and answer with an error.
    /// </summary>
    internal sealed class DisposeLockWrapper : IDisposable
    {
        private readonly ReaderWriterLockSlim m_Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly int m_TimeoutInMilliseconds;
        private volatile bool m_IsDisposed;

        public DisposeLockWrapper(int timeoutInMilliseconds)
        {
            m_TimeoutInMilliseconds = timeoutInMilliseconds;
        }

        public IDisposable CreateLock()
        {
            if (m_IsDisposed || !m_Lock.TryEnterReadLock(m_TimeoutInMilliseconds))
            {
                if (m_IsDisposed)
                    return new Releaser(null);
                throw new TimeoutException("The lock could not be taken in time.");
            }
            return new Releaser(m_Lock);
        }

        public void Dispose()
        {
            if (m_Lock.TryEnterWriteLock(m_TimeoutInMilliseconds))
            {
                m_IsDisposed = true;
                m_Lock.ExitWriteLock();
            }
            else
            {
                m_IsDisposed = true;
            }
        }

        private sealed class Releaser : IDisposable
        {
            private ReaderWriterLockSlim m_Lock;

            public Releaser(ReaderWriterLockSlim readerWriterLock)
            {
                m_Lock = readerWriterLock;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref m_Lock, null)?.ExitReadLock();
            }
        }
    }
}
