using System;
using System.Collections.Generic;

using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.Localization;
using System.Threading;

namespace Com.EltaNex.Common.MessageProcessor
{
    /// <summary>
    /// In-memory entry to identify a message with its header (PendingEntries List).
    /// An entry has also a send and receive heartbeat. The heart beat are used to automatically perform ask resend 
    /// or message sending in order to avoid the damn waiting. This can be converted into a new methode using
    /// Thread.Sleep that will decrement the values of the hb to 0
    /// </summary>
    /// <remarks>The heart beat values can also be used to implement an algorithm on avaliable bandwith ( not implemented yet)</remarks>
    internal class PendingEntry
    {
        /// <summary>
        ///  peridod of speed for sending messages in the heart beat (the increment of heat beat)
        /// </summary>
        public const int SendDivider = 3000000;
        /// <summary>
        ///  peridod of speed for receiving pakcets in the heart beat (the increment of heat beat)
        /// </summary>
        public const int ReceiveDivider = 1500000;
        /// <summary>
        /// peridod of speed for losing connection (the increment of heat beat)
        /// </summary>
        public const int LostDivider = 1500000;
        /// <summary>
        /// Lowest bound for send heart beat
        /// </summary>
        public const int SendMin = 1;
        /// <summary>
        /// Lowest bound for receive heart beat
        /// </summary>
        public const int ReceiveMin = 1;
        /// <summary>
        /// Highest bound for receive heart beat
        /// </summary>
        public const int ReceiveMax = 4;
        /// <summary>
        /// Lowest bound for loss of connection
        /// </summary>
        public const int LostMin = 10;

        /// <summary>
        /// Countdown counters: the Beat methods decrement them and the GoOn methods reset them to
        /// their periods. Each check below fires when its counter is exactly zero.
        /// </summary>
        private int m_heartbeat_send;
        private int m_heartbeat_receive;
        private int m_heartbeat_lost;

        private int m_heartbeat_send_period;
        private int m_heartbeat_receive_period;
        private int m_heartbeat_lost_period;

        /// <summary>
        /// !!!!!!!!! this messages has can be a wrapper that can make reference to a stream where the message is written
        /// then this stream can be deleted from the disk after message treatment
        /// </summary>
        private IMMessage m_message; 
        private MessageHeader m_mh;

        public PendingEntry(MessageHeader h, IMMessage m)
        {
            if (h == null || m == null)
                throw new ArgumentNullException("msg",LocalizedString.Get("invalid_object"));
            m_mh = h;
            m_message = m;
            // Periods scale with message length, which is read only here. For example, 4,500,000
            // bytes give send 2, receive min(4, 4) = 4 and lost 13 beats.
            m_heartbeat_send_period = m.Length / SendDivider + 1;
            m_heartbeat_receive_period = Math.Min(m.Length / ReceiveDivider + 1, ReceiveMax);
            m_heartbeat_lost_period = m.Length / LostDivider + LostMin;

            // All three counters start at their full periods.
            GoOnReceive();
            GoOnSend();
        }

        /// <summary>
        /// Heart beat for receive
        /// </summary>
        public int HeartbeatReceive
        {
            get { return m_heartbeat_receive; }
        }

        /// <summary>
        /// Heart beat for send
        /// </summary>
        public int HeartbeatSend
        {
            get { return m_heartbeat_send; }
        }

        /// <summary>
        /// Heart beat for message send failure
        /// </summary>
        public int HeatbeatLost
        {
            get { return m_heartbeat_lost; }
        }

        /// <summary>
        /// Can ask for resend (heartbeat is empty)
        /// </summary>
        public bool CanAskResend
        {
            // CompareExchange with equal values is an atomic read. Only exactly zero counts, so a
            // counter beaten past zero reads false until it is reset.
            get { return Interlocked.CompareExchange(ref m_heartbeat_receive, 0, 0) == 0; }
        }

        /// <summary>
        /// Sending is complete, can remove safely send entry (heartbeat is empty)
        /// </summary>
        public bool CanRemoveSend
        {
            get { return Interlocked.CompareExchange(ref m_heartbeat_send, 0, 0) == 0; }
        }

        /// <summary>
        /// Check if message is consider as lost for realization of send (heartbeat is empty)
        /// </summary>
        public bool IsMessageLost
        {
            get { return Interlocked.CompareExchange(ref m_heartbeat_lost, 0, 0) == 0; }
        }

        public MessageHeader Header
        {
            get { return m_mh; }
        }
        /// <summary>
        /// associated message
        /// </summary>
        public IMMessage Message
        {
            get { return m_message; }
            set
            {
                lock (this)
                {
                    m_message = value;
                }
            }
        }

        /// <summary>
        /// set heatbeat (send) to the initial period
        /// </summary>
        public void GoOnSend()
        {
            Interlocked.Exchange(ref m_heartbeat_send, m_heartbeat_send_period);
        }

        /// <summary>
        ///  set heatbeat (receive remote CPU) to the initial period
        ///  set heatbeat (receive: no respond to sender) to the initial period
        /// </summary>
        public void GoOnReceive()
        {
            Interlocked.Exchange(ref m_heartbeat_receive, m_heartbeat_receive_period);
            Interlocked.Exchange(ref m_heartbeat_lost, m_heartbeat_lost_period);
        }

        /// <summary>
        ///  Reduce the time interval before giving up the connection.
        /// </summary>
        public void GoOnReceiveForSmallerTime()
        {
            // Caps the receive period at 2 for this call and every later GoOnReceive; the lost
            // counter is not reset.
            if (m_heartbeat_receive_period > 2)
                Interlocked.Exchange(ref m_heartbeat_receive_period, 2);
            Interlocked.Exchange(ref m_heartbeat_receive, m_heartbeat_receive_period);
        }

        /// <summary>
        /// Decrease ONE  sending cpu
        /// </summary>
        public void BeatSend() { Interlocked.Decrement(ref m_heartbeat_send); }
        /// <summary>
        /// Decrease ONE  receive cpu
        /// </summary>
        public void BeatReceive() { Interlocked.Decrement(ref m_heartbeat_receive); }
        /// <summary>
        /// Decrease ONE when no respond fromn receiver
        /// </summary>
        public void BeatLost() { Interlocked.Decrement(ref m_heartbeat_lost); }
    }
}
