/*
 * Per-message checks by header or id (processable, already received, marked) and calls that allow
 * or mark an id.
 */
using System;
using Com.EltaNex.Common.Network;

namespace Com.EltaNex.Common.MessageProcessor
{
    public interface IMessageProcessorInteract
    {
        bool CanProcessMessage(MessageHeader mh);
        bool IsAlreadyReceived(Guid mid);
        bool IsMessageMarked(Guid mid);
        void AllowMessage(Guid mid);
        void MarkMessage(Guid mid);
    }
}
