/*
 * Declares a message service keyed by causal event category, where processors and instrumentation
 * are registered. Send takes a header and a message. Callers can check or cancel transfers by
 * message id, dump state to a writer, and close it.
 */
using System;
using Com.EltaNex.Common.Global;

namespace Com.EltaNex.Common.MessageProcessor
{
    public interface IMessageProcessorService
    {
        void RegisterMessageProcessor(ISpecificMessageProcessor mp);
        void RegisterInstrumentation(IMessageInstrumentation mi);
        void UnregisterMessageProcessor(CausalEventCategory c);
        void UnregisterMessageSend(Guid mid);
        ISpecificMessageProcessor FindMessageProcessor(CausalEventCategory c);
        IMessageProcessorInteract GetMessageProcessorInteract();
        void Send(Com.EltaNex.Common.Network.MessageHeader mh, Com.EltaNex.Common.Network.IMMessage m);
        void Dump(System.IO.TextWriter t,System.IFormatProvider fp);
        bool IsSending(Guid mid);
        bool IsReceiving(Guid mid);
        void CancelSend(CausalEventCategory category, Guid mid);
        void Close();
	}
}
