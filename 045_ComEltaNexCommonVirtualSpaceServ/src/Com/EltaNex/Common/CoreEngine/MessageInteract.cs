/*
 * Decides whether an incoming message should be processed, and keeps a lock-guarded list of at
 * most 30 message IDs that are marked to be refused. MarkMessage appends an ID and evicts the
 * oldest once the list is full, AllowMessage removes one, and ClearCache empties the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.MessageProcessor;

namespace Com.EltaNex.Common.CoreEngine
{
    internal class MessageInteract : IMessageProcessorInteract
    {
        private const int MAX_TRACKED_COUNT = 30;
        /// <summary>
        /// Compared with MAX_TRACKED_COUNT to trigger eviction; it is changed only under the writer
        /// lock, together with the list.
        /// </summary>
        private int trackedCount = 0;

        private readonly List<Guid> m_messages_tracked_list;
        private readonly IRedoLogService m_rls;
        private readonly ReaderWriterLock m_rwl;

        public MessageInteract(IRedoLogService rls)
        {
            Assert.Argument(rls, "rls");

            m_rwl = new ReaderWriterLock();
            // Capacity 31 leaves room for the one extra entry that MarkMessage adds before it
            // evicts.
            m_messages_tracked_list = new List<Guid>(MAX_TRACKED_COUNT + 1);
            m_rls = rls;
        }

        internal void DumpMarked()
        {
            try
            {
                Guid[] items = m_messages_tracked_list.ToArray();
                foreach (Guid item in items)
                    Console.Out.WriteLine(item);
            }
            catch (Exception ex) { Console.Out.WriteLine("!> Dump Marked: " + ex); }
        }
        public bool CanProcessMessage(MessageHeader mh)
        {
            // Order matters: a marked ID is refused even in sniff mode or with loopback on.
            if (IsMessageMarked(mh.MessageID))
                return false;

            if (Global.Data.Sniff)
                return true;

            // A message sent by this peer is accepted only with loopback on, so the group check
            // below never sees this peer as the sender.
            if (mh.FromPeerID == Global.Data.PeerId)
                return Global.Data.LoopBack;

            if (Global.Data.IsMemberGroupID(mh.ToGroupID))
            {
                return mh.FromPeerID != Global.Data.PeerId; // do not receive my message from a groupved msg
            }

            // Here the target group, if any, is not one this peer belongs to, so group-addressed
            // or other-peer messages are refused; broadcasts and messages addressed to this peer
            // pass.
            if (mh.ToGroupID != Guid.Empty || (mh.ToPeerID != Global.Data.PeerId && mh.ToPeerID != Guid.Empty))
                return false;
            return true;
        }

        public bool IsAlreadyReceived(Guid mid)
        {
            return m_rls.AlreadyReceived(mid, false);
        }

        public bool IsMessageMarked(Guid mid)
        {
            using (ReaderLock rl = new ReaderLock(m_rwl))
            {
                bool b = m_messages_tracked_list.LastIndexOf(mid) != -1;
                return b;
            }
        }

        public void AllowMessage(Guid mid)
        {
            using (WriterLock wl = new WriterLock(m_rwl))
            {
                // List.Remove drops only the first occurrence, so an ID that was marked twice
                // stays marked.
                m_messages_tracked_list.Remove(mid);
                Interlocked.Decrement(ref trackedCount);
            }
        }

        public void MarkMessage(Guid mid)
        {
            using (WriterLock wl = new WriterLock(m_rwl))
            {
                m_messages_tracked_list.Add(mid);
                // Example: with 30 IDs held, a 31st raises the count to 31, so index 0 (the
                // oldest) is dropped and the count returns to 30. Duplicates are not checked, and
                // each copy takes a slot.
                if (Interlocked.Increment(ref trackedCount) > MAX_TRACKED_COUNT)
                {
                    m_messages_tracked_list.RemoveAt(0);
                    Interlocked.Decrement(ref trackedCount);
                }
            }
        }

        public void ClearCache()
        {
            using (WriterLock rw = new WriterLock(m_rwl))
            {
                m_messages_tracked_list.Clear();
                Interlocked.Exchange(ref trackedCount, 0);
            }
        }
    }
}
