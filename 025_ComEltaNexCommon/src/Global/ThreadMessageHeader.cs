/*
 * Serializable message header holding the message id, group, sender and receiver ids, two
 * timestamps and routing flags. The static SetHeader, GetHeader and ResetHeader keep one instance
 * per thread in a ThreadSlot, so code deeper in the same call chain can read a header set by its
 * caller without it being passed along. SetHeader goes through GetHeader, which creates an empty
 * header on first use, and then overwrites that same instance. ResetHeader clears the ids, Local
 * and IsReplay but leaves the other fields as they were.
 */
using System;
using System.Net;

namespace Com.EltaNex.Common.Global
{
    [Serializable]
    public sealed class ThreadMessageHeader
    {
        /// <summary>
        /// Slot name shared by GetHeader, SetHeader and ResetHeader; all three must use it to reach
        /// the same per-thread header.
        /// </summary>
        private const string m_slot_name = "header_method";

        private Guid m_group;
        private Guid m_peer_from;
        private Guid m_peer_to;
        private Guid m_msg_id;
        private bool m_no_proxy = false;
        private bool m_replay = false;
        private DateTime m_local;
        private DateTime m_mbone;
        private bool m_encrypt = false;
        private bool m_local_call = false;
        private IPAddress m_remote_ip;

        public ThreadMessageHeader(Guid id, Guid g, Guid f, Guid t)
            : this(id, g, f, t, DateTime.MinValue)
        { }

        /// <summary>
        /// Marks the header NoProxy and LocalCall; MBone starts at DateTime.MinValue.
        /// </summary>
        public ThreadMessageHeader(Guid id, Guid g, Guid f, Guid t, DateTime local)
        {
            m_msg_id = id;
            this.m_group = g;
            this.m_peer_from = f;
            this.m_peer_to = t;
            this.m_local = local;
            this.m_mbone = DateTime.MinValue;
            this.m_no_proxy = true;
            this.m_local_call = true;
        }

        /// <summary>
        /// Copies the ids, both timestamps and LocalCall, and forces NoProxy to true. IsReplay,
        /// Encrypt and RemoteIp are not copied, so they keep false, false and null.
        /// </summary>
        public ThreadMessageHeader(ThreadMessageHeader mh)
        {
            if (mh == null) throw new ArgumentNullException("a", Localization.LocalizedString.Get("invalid_argument"));
            m_msg_id = mh.m_msg_id;
            this.m_group = mh.m_group;
            this.m_peer_from = mh.m_peer_from;
            this.m_peer_to = mh.m_peer_to;
            this.m_local = mh.m_local;
            this.m_mbone = mh.m_mbone;
            this.m_no_proxy = true;
            this.m_local_call = mh.m_local_call;
        }

        /// <summary>
        /// Leaves every Guid empty, both times at DateTime.MinValue and every flag false; GetHeader
        /// uses it for a thread's first header.
        /// </summary>
        public ThreadMessageHeader()
        { }

        public Guid Id
        {
            get { return m_msg_id; }
            set { m_msg_id = value; }
        }

        public Guid Group
        {
            get { return m_group; }
            set { m_group = value; }
        }

        public Guid From
        {
            get { return m_peer_from; }
            set { m_peer_from = value; }
        }

        public Guid To
        {
            get { return m_peer_to; }
            set { m_peer_to = value; }
        }

        public DateTime Local
        {
            get { return m_local; }
            set { m_local = value; }
        }

        public DateTime MBone
        {
            get { return m_mbone; }
            set { m_mbone = value; }
        }

        public bool NoProxy
        {
            get { return m_no_proxy; }
            set { m_no_proxy = value; }
        }

        public bool IsReplay
        {
            get { return m_replay; }
            set { m_replay = value; }
        }

        public bool LocalCall
        {
            get { return m_local_call; }
            set { m_local_call = value; }
        }

        public IPAddress RemoteIp
        {
            get { return m_remote_ip; }
            set { m_remote_ip = value; }
        }

        public bool Encrypt
        {
            get { return m_encrypt; }
            set { m_encrypt = value; }
        }

        public static ThreadMessageHeader SetHeader(Guid message_id, Guid group_id, Guid from_id, Guid to_id)
        {
            // Stamps Local with TimeManager.Now, which is UTC.
            return SetHeader(message_id, group_id, from_id, to_id, TimeService.TimeManager.Now);
        }

        /// <summary>
        /// Returns the thread's shared instance, so a reference kept from an earlier call sees the
        /// new values. Fields other than the ids and Local keep whatever they held before.
        /// </summary>
        public static ThreadMessageHeader SetHeader(Guid message_id, Guid group_id, Guid from_id, Guid to_id, DateTime local)
        {
            ThreadMessageHeader mh = GetHeader();
            if (mh == null)
            {
                // first message
                mh = new ThreadMessageHeader(message_id, group_id, from_id, to_id, local);
                ThreadSlot.SetData(m_slot_name, mh);
                return mh;
            }
            else
            {
                mh.Id = message_id;
                mh.Group = group_id;
                mh.From = from_id;
                mh.To = to_id;
                mh.Local = local;
                return mh;
            }
        }

        public static ThreadMessageHeader GetHeader()
        {
            // An empty slot casts to null; any other type stored under this name would throw
            // InvalidCastException.
            ThreadMessageHeader mh = (ThreadMessageHeader)ThreadSlot.GetData(m_slot_name);
            if (mh == null)
            {
                // first message
                mh = new ThreadMessageHeader();
                ThreadSlot.SetData(m_slot_name, mh);
            }
            return mh;
        }

        /// <summary>
        /// Does nothing if this thread has no header and creates none. The slot is kept, so the
        /// next SetHeader reuses this cleared instance.
        /// </summary>
        public static void ResetHeader()
        {
            ThreadMessageHeader mh = (ThreadMessageHeader)ThreadSlot.GetData(m_slot_name);
            if (mh != null)
            {
                mh.Id = Guid.Empty;
                mh.Group = Guid.Empty;
                mh.From = Guid.Empty;
                mh.To = Guid.Empty;
                mh.Local = DateTime.MinValue;
                mh.IsReplay = false;
            }
        }
    }

}
