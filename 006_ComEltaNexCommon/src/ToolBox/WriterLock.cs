using System;
using System.Threading;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// Holds the writer lock of a ReaderWriterLock until disposed. A thread that already holds the
    /// reader lock is upgraded, and downgraded back on dispose.
    /// </summary>
    public sealed class WriterLock : IDisposable
    {
        private ReaderWriterLock m_lock;
        private LockCookie m_cookie;
        private bool m_upgraded;

        public WriterLock(ReaderWriterLock l)
            : this(l, Timeout.Infinite)
        {
        }

        /// <summary>
        /// Throws ApplicationException when the lock is not had within timeout milliseconds.
        /// </summary>
        public WriterLock(ReaderWriterLock l, int timeout)
        {
            if (l.IsReaderLockHeld && !l.IsWriterLockHeld)
            {
                m_cookie = l.UpgradeToWriterLock(timeout);
                m_upgraded = true;
            }
            else
            {
                l.AcquireWriterLock(timeout);
            }
            m_lock = l;
        }

        public void Dispose()
        {
            ReaderWriterLock l = m_lock;
            m_lock = null;
            if (l == null) return;
            if (m_upgraded) l.DowngradeFromWriterLock(ref m_cookie);
            else l.ReleaseWriterLock();
        }
    }
}
