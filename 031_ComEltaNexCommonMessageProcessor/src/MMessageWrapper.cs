using System;
using System.IO;
using System.Collections.Generic;

using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.MessageProcessor
{
	/// <summary>
	/// Progress data: Pct is a whole percentage of fragments written, and 100 once none remain.
	/// </summary>
	public class FragmentWrittenArgs : EventArgs
	{
		private int pct;
		public FragmentWrittenArgs (int pct)
		{
			this.pct = pct;
		}

		public int Pct
		{
			get { return pct; }
		}
	}

    /// <summary>
    /// Wrapper for messages that are large and are sent by fragment.
    /// This object is mutli-thread and should be thread safe (locking is done internally).
    /// </summary>
    public class MMessageWrapper : IMMessage
    {
		/// <summary>
		/// Raised from WriteFragment while the wrapper lock is held. Handlers run on the writing
		/// thread and should not wait on other threads that use this wrapper.
		/// </summary>
		public event EventHandler<FragmentWrittenArgs> FragmentWritten;

        /// <summary>
        /// Payload size of one fragment
        /// </summary>
        private const int FragmentSize = 1190;

        /// <summary>
        /// The inner stream
        /// </summary>
        protected Stream m_ms;
        /// <summary>
        /// Unique ID used to track the message
        /// </summary>
        private Guid m_id;
        /// <summary>
        /// Causal Event type and category
        /// </summary>
        private CausalEventType m_cet;
        /// <summary>
        /// Stream length
        /// </summary>
        private int m_s;
        /// <summary>
        /// Flag for disposed state.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Bit representation of the missing fragment for receive mesasge.
        /// </summary>
        private BitMap m_remaining_fragment_list;
        /// <summary>
        /// Index of fragment expected to be receive
        /// </summary>
        private int m_expected_fragment;
        /// <summary>
        /// Number of received fragments at the last progress notification
        /// </summary>
        private int m_prev_total_fragment_count = 0;
        /// <summary>
        /// Number of fragments received so far
        /// </summary>
        private int m_total_fragment_recv = 0;

        /// <summary>
        /// Hidden constructor (only to avoid the creation of MMessageWrapper without initialized members).
        /// </summary>
        private MMessageWrapper() { }

        /// <summary>
        /// Construct the wrapper to handle a message to be sent.
        /// </summary>
        /// <param name="id">message unique ID</param>
        /// <param name="cet">Causal event type and causal event category</param>
        /// <param name="ms">memory stream containing the entire message</param>
        public MMessageWrapper(Guid id, CausalEventType cet, Stream ms)
            : this(id, cet, ms, (int)ms.Length)
        { }

        /// <summary>
        /// Construct the wrapper to handle a message to be sent.
        /// </summary>
        /// <param name="id">message unique ID</param>
        /// <param name="cet">Causal event type and causal event category</param>
        /// <param name="ms">memory stream containing the entire message</param>
        /// <param name="s">overrides the message length in the stream with the passed value</param>
        public MMessageWrapper(Guid id, CausalEventType cet, Stream ms, int s)
        {
            if (ms == null)
                throw new ArgumentNullException("ms", LocalizedString.Get("invalid_object"));
            // Every fragment access seeks the stream, so a non-seekable stream is rejected up
            // front.
            if (!ms.CanSeek)
                throw new MessageProcessorException(LocalizedString.Get("invalid_stream"));

            m_id = id;
            m_cet = cet;
            m_ms = ms;
            m_s = s;

            Init();
        }

        /// <summary>
        /// Construct the wrapper to handle a message to be received.
        /// </summary>
        /// <param name="id">message unique ID</param>
        /// <param name="cet">Causal event type and causal event category</param>
        /// <param name="ms">memory stream containing the entire message including fake space</param>
        /// <param name="s">overrides the message length in the stream with the passed value</param>
        /// <param name="hdr">indicates the number of fragment expected (available fragment)</param>
        public MMessageWrapper(Guid id, CausalEventType cet, Stream ms, int s, BitMap hdr)
        {
            if (ms == null)
                throw new ArgumentNullException("ms", LocalizedString.Get("invalid_object"));
            if (hdr == null)
                throw new ArgumentNullException("hdr");
            if (!ms.CanSeek)
                throw new MessageProcessorException(LocalizedString.Get("invalid_stream"));

            m_id = id;
            m_cet = cet;
            m_ms = ms;
            m_s = s;

            // The bitmap size must equal the fragment count derived from s. For example, s = 2500
            // needs a bitmap of 3. Any mismatch is traced and throws.
            m_expected_fragment = FragmentCount;
            if (m_expected_fragment != hdr.InitialSize)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("Expected size {0} and BitMap size {1} are incoherent (sIndx={2})",
                        m_expected_fragment, hdr.InitialSize, hdr.SizeIndex));
                throw new ArgumentNullException("size_and_bitmap_incoherent");
            }
            m_remaining_fragment_list = hdr;
        }

        /// <summary>
        /// Construct a wrapper to receive a message of a given size.
        /// </summary>
        /// <param name="id">message unique ID</param>
        /// <param name="cet">Causal event type and causal event category</param>
        /// <param name="s">message length</param>
        public MMessageWrapper(Guid id, CausalEventType cet, int s)
        {
            m_cet = cet;
            m_id = id;
            m_s = s;

            // The capacity only reserves memory. Length still reports s, because m_s is kept while
            // the stream is shorter.
            m_ms = new MemoryStream(s);
            if (m_ms == null)
                throw new OutOfMemoryException(LocalizedString.Get("can_not_create_object"));
            Init();
        }

        /// <summary>
        /// Initalization of members.
        /// </summary>
        private void Init()
        {
            // Set to 0 here. InitializeRemainingFragmentList replaces it with FragmentCount unless
            // a bitmap already exists.
            m_expected_fragment = 0;
            InitializeRemainingFragmentList();
        }

        /// <summary>
        /// Initalize the bitmap corresponding to all fragments remaining to be received.
        /// The bitmap is initialized only once (as a lazy initializer)
        /// </summary>
        private void InitializeRemainingFragmentList()
        {
            lock (this)
            {
                // the array is build only once
                if (m_remaining_fragment_list != null)
                    return;

                m_expected_fragment = FragmentCount;
                m_remaining_fragment_list = new BitMap(m_expected_fragment);
                if (m_remaining_fragment_list == null)
                    throw new OutOfMemoryException(LocalizedString.Get("can_not_create_object"));
                // A set bit means the fragment is still missing; a cleared bit means it has been
                // written.
                m_remaining_fragment_list.Fill(true);
            }
        }

        /// <summary>
        /// Map of fragments to be received or sent.
        /// It is given to the AcknowledgeProtocol to acknowledge messages with partial piece of data.
        /// </summary>
        public BitMap ReceivedPackets
        {
            get { return m_remaining_fragment_list; }
        }

        /// <summary>
        /// Unique ID to identify the message
        /// </summary>
        public Guid Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Causal event category of the message (used for priority of dealing)
        /// </summary>
        public CausalEventCategory Category
        {
            // The category sits in the upper 16 bits of the event type, so 0x00030005 gives
            // category 3.
            get { return (CausalEventCategory)((int)m_cet / (0x10000)); }
        }

        /// <summary>
        /// Causal event type of the message(can be used for priority of dealing)
        /// </summary>
        public CausalEventType Type
        {
            get { return m_cet; }
        }

        /// <summary>
        /// Get the length of the stream.
        /// </summary>
        public int Length
        {
            get
            {
                lock (this)
                {
                    // After Close the length reads -1, which makes FragmentCount 0.
                    if (disposed) return -1;
                    try
                    {
                        // The length only grows: it follows the stream once the stream is longer
                        // than s, but a shorter stream keeps the value s.
                        if (m_s < m_ms.Length)
                            m_s = (int)m_ms.Length;
                    }
                    catch (Exception e) { System.Diagnostics.Trace.WriteLine(e); }
                }
                return m_s;
            }
        }

        /// <summary>
        /// Number of fragment of the entire message stream.
        /// </summary>
        public int FragmentCount
        {
            // Rounded up. For example, 2500 bytes / 1190 = 2.1 gives 3 fragments, and the last one
            // holds 120 bytes.
            get { return (int)(Math.Ceiling((double)(this.Length) / FragmentSize)); }
        }

        /// <summary>
        /// The inner stream
        /// </summary>
        public Stream InnerStream
        {
            get { return m_ms; }
        }

        /// <summary>
        /// How many fragment remaining to be written in the stream (receive)
        /// </summary>
        public int FragmentRemaining
        {
            get
            {
                lock (this)
                {
                    // Counts the set bits, i.e. fragments not yet written.
                    return (int)(m_remaining_fragment_list.TrueCount);
                }
            }

        }

        /// <summary>
        /// Approriate flag that the object has been destroyed.
        /// </summary>
        public bool isDisposed
        {
            get { return disposed; }
        }

		protected void FragmentWrittenInvoke(int pct)
		{
			if (FragmentWritten != null)
				FragmentWritten(this, new FragmentWrittenArgs(pct));
		}

        /// <summary>
        /// Check if all bits are null for the nth fragment.
        /// </summary>
        /// <param name="n">nth fragment</param>
        /// <returns>true or false, fragment has been received or not</returns>
        private bool IsFragmentEmpty(int n)
        {
            // True while the bit is still set, meaning the fragment has not been written.
            lock (m_remaining_fragment_list)
            {
                if (!m_remaining_fragment_list[n])
                    return false;
            }
            return true;
        }

        /// <summary>
        ///  Update the mask after fragment has been written (redundant packet problem)
        /// </summary>
        /// <param name="n">nth fragment to pass to 0</param>
        private void MarkFragmentHasWritten(int n)
        {
            lock (m_remaining_fragment_list)
            {
                m_remaining_fragment_list[n] = false;
            }
        }

        /// <summary>
        /// Read the N-th fragment in the 'unfragmented' stream
        /// </summary>
        /// <param name="n">index of the fragment</param>
        /// <param name="buffer">destination memory</param>
        /// <returns>number of byte read</returns>
        public int ReadFragment(int n, byte[] buffer, int frgLength)
        {
            // n must be non-negative and frgLength positive; the stream offset is n * frgLength.
            if (n < 0 || buffer == null || frgLength <= 0)
                throw new ArgumentException();

            long restore;
            int readLength;
            // Locks always nest as this, then m_ms, then the bitmap. Keep that order in new code
            // to avoid deadlocks.
            lock (this)
            {
                lock (m_ms)
                {
                    // The position is saved and restored so other users of the shared stream see
                    // it unchanged.
                    restore = m_ms.Position;
                    try
                    {
                        m_ms.Seek((long)(n * frgLength), SeekOrigin.Begin);
                        readLength = m_ms.Read(buffer, 0, frgLength);
                        if (m_ms.Position != n * frgLength + readLength)
                            System.Diagnostics.Trace.WriteLine(
                                string.Format("****** Fragment {0} read at the wrong place (current pos = {1}) (l={2})!!!",
                                n, m_ms.Position, readLength));

                        // Mismatched read lengths are only traced; the byte count actually read is
                        // still returned.
                        if (this.Length < (n + 1) * FragmentSize)
                        {
                            if (this.Length - n * FragmentSize != readLength)
                                System.Diagnostics.Trace.WriteLine(
                                    string.Format("!!! > Invalid read of {0}th (last) packet length: {1} (expected: {2}) ", 
                                    n, readLength, (this.Length - n * FragmentSize)));
                        }
                        else
                        {
                            if (FragmentSize != readLength)
                                System.Diagnostics.Trace.WriteLine(
                                    string.Format("!!! > Invalid read of {0}th packet length: {1} (expected: {2}) ", 
                                    n, readLength, FragmentSize));
                        }
                    }
                    finally
                    {
                        m_ms.Seek(restore, SeekOrigin.Begin);
                    }
                }
            }
            return readLength;
        }

        /// <summary>
        /// write the fragment in the inner stream at the appropriate place
        /// </summary>
        /// <param name="n">index of the fragment</param>
        /// <param name="c">content of the fragment</param>
        /// <returns>true if the fragment has been written, false if not</returns>
        public bool WriteFragment(int n, byte[] c)
        {
            lock (this)
            {
                // A fragment that was already written, such as a duplicate packet, is ignored and
                // false is returned.
                if (!IsFragmentEmpty(n))
                    return false;

                int length = c.Length;
                int position = (n + 1) * FragmentSize;
                if (this.Length < position)
                {
                    if (this.Length - n * FragmentSize != length)
                        System.Diagnostics.Trace.WriteLine(string.Format("!!! > Invalid write of {0}th (last) packet length: {1} (expected: {2}) ", 
                            n, length, (this.Length - n * FragmentSize)));
                    // The last fragment is cut to the bytes left in the message. With Length 2500
                    // and n = 2, position is 3570 and 1190 - 1070 = 120 bytes are written.
                    length = FragmentSize - (position - this.Length);
                }
                else
                {
                    if (FragmentSize != length)
                        System.Diagnostics.Trace.WriteLine(string.Format("!!! > Invalid write of {0}th packet length: {1} (expected: {2}) ", n, length, FragmentSize));
                }

                lock (m_ms)
                {
                    long restore = m_ms.Position;
                    try
                    {
                        m_ms.Seek((long)(n * FragmentSize), SeekOrigin.Begin);
                        m_ms.Write(c, 0, length);
                        m_ms.Flush();
                        if (m_ms.Position != n * FragmentSize + length)
                            System.Diagnostics.Trace.WriteLine(string.Format("****** Fragement {0} written at the wrong place (current pos = {1}) !!!", n, m_ms.Position));
                        // The bit is cleared only after the bytes are written, so a failing write
                        // leaves the fragment marked as missing.
                        MarkFragmentHasWritten(n);
                    }
                    finally
                    {
                        m_ms.Seek(restore, SeekOrigin.Begin);
                    }
                }

				// The first write only records a baseline. Later events fire once at least 1% more
				// fragments have arrived: 300 fragments, baseline 10 and 13 received gives 300 /
				// 300 = 1%.
				m_total_fragment_recv = (int)m_remaining_fragment_list.FalseCount;
                if (m_prev_total_fragment_count == 0)
                    m_prev_total_fragment_count = m_total_fragment_recv;
                int pctd = ((m_total_fragment_recv - m_prev_total_fragment_count) * 100) / FragmentCount;
                // The final fragment always reports 100, even when the step is below 1%.
                if (pctd >= 1 || m_remaining_fragment_list.TrueCount == 0)
                {
                    int pct = 100;
                    if (m_remaining_fragment_list.TrueCount > 0)
                        pct = (m_total_fragment_recv * 100) / FragmentCount;
					FragmentWrittenInvoke(pct);
                    m_prev_total_fragment_count = m_total_fragment_recv;
                }
            }
            return true;
        }

        /// <summary>
        /// Close message for all treatment.
        /// </summary>
        public virtual void Close()
        {
            // Disposed is set before the stream closes. A second call finds m_ms null and its
            // exception is swallowed, so repeated Close is quiet.
            try
            {
                lock (this)
                {
                    disposed = true;
                    lock (m_ms)
                    {
                        m_ms.Close();
                    }
                    m_ms = null;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Used by AcknowledgeProtocol processor to make a connection with ack provider. 
        /// </summary>
        public virtual void SendClose() { }

        /// <summary>
        /// Gives a list of missing fragment of this object (max m elements);
        /// </summary>
        /// <param name="m">max number of list elements</param>
        /// <returns>list of missings elements that are missing</returns>
        public List<int> GiveUnreceivedFragment(int m)
        {
            int N;
            List<int> remaining;
            lock (m_remaining_fragment_list)
            {
                // Returns at most m indices of fragments still missing, in the order the bitmap's
                // First/Next walk yields them.
                N = Math.Min(m, (int)(m_remaining_fragment_list.TrueCount));
                remaining = new List<int>(N);
                if (m <= 0)
                    return remaining;

                long j = m_remaining_fragment_list.First();
                for (int i = 0; i < N && j >= 0; i++)
                {
                    remaining.Add((int)j);
                    j = m_remaining_fragment_list.Next(j);
                }
            }
            return remaining;
        }

        public void CompleteReceiving()
        {
            // Marks every fragment as written: FragmentRemaining becomes 0 and later WriteFragment
            // calls return false.
            m_remaining_fragment_list.Fill(false);
        }

        #region IDebuggable Membres

        public void Dump(System.IO.TextWriter t, System.IFormatProvider fp)
        {
            // Lists the indices still missing on standard output, framed by separators on standard
            // error.
            Console.Error.WriteLine("--------------------------");
            for (long l = m_remaining_fragment_list.First(); l != -1; l = m_remaining_fragment_list.Next(l))
                Console.Out.WriteLine("{0}", l);
            Console.Error.WriteLine("--------------------------");
        }
        #endregion
    }
}
