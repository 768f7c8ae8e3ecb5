/*
 * Declares callbacks that report each stage of a fragmented message transfer by header or message
 * id: start, per-fragment send and receive, resend requests and answers, duplicate fragments,
 * completion, loss and unregistering.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Network;

namespace Com.EltaNex.Common.MessageProcessor
{
    public interface IMessageInstrumentation
    {
        void StartSend(MessageHeader mh);
        void StartReceive(MessageHeader mh);
        void CompleteMessage(Guid m_id);
        void UnRegister(Guid m_id);
        void Lost(Guid m_id);
        void SendFragment(Guid m_id, long idx);
        void ReceiveFragment(MessageHeader mh, byte[] buf);
        void ResendFragment(Guid m_id, long idx);
        void AnswerResendFragment(MessageHeader mh, byte[] buf);
        /// <summary>
        /// The list carries the fragment indexes being asked for, and frgCount is passed beside it.
        /// </summary>
        void AskResendFragment(Guid m_id, System.Collections.IList list, int frgCount);
        void AlreadyReceived(Guid m_id, long idx);
    }
}
