using System;
using System.Threading;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// Holds the reader lock of a ReaderWriterLock until disposed: using (new ReaderLock(rwl)) { ... }
    /// </summary>
    public sealed class ReaderLock : IDisposable
    {
        private ReaderWriterLock m_lock;

        public ReaderLock(ReaderWriterLock l)
            : this(l, Timeout.Infinite)
        {
        }

        /// <summary>
        /// Throws ApplicationException when the lock is not had within timeout milliseconds.
        /// </summary>
        public ReaderLock(ReaderWriterLock l, int timeout)
        {
            l.AcquireReaderLock(timeout);
            m_lock = l;
        }

        public void Dispose()
        {
            ReaderWriterLock l = m_lock;
            m_lock = null;
            if (l != null) l.ReleaseReaderLock();
        }
    }
}
