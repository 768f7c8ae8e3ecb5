/*
 * Adapts the static MessageProcessorService to the IMessageProcessorService and IMessageProcessor
 * interfaces, forwarding every member to it. All state lives in that static class, so every
 * instance of this manager shares the same processors, pending lists, guard threads and network
 * channel.
 */
using System;
using System.IO;
//
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.Global;

namespace Com.EltaNex.Common.MessageProcessor
{
    public class MessageProcessorManager : IMessageProcessorService, IMessageProcessor
    {
        /// <summary>
        /// Init checks both arguments, replaces the shared processor and pending maps, and starts
        /// the send and receive guard threads, so the service is only usable after this constructor
        /// has run.
        /// </summary>
        public MessageProcessorManager(IMessageProcessorInteract interact,
            NetworkChannel n)
        {
            MessageProcessorService.Init(interact, n);
        }

        // [IMessageProcessorService]
        #region IMessageProcessorService Members
        public void RegisterInstrumentation(IMessageInstrumentation mi)
        {
            MessageProcessorService.RegisterInstrumentation(mi);
        }

        public void RegisterMessageProcessor(ISpecificMessageProcessor mp)
        {
            MessageProcessorService.RegisterMessageProcessor(mp);
        }

        public void UnregisterMessageProcessor(CausalEventCategory c)
        {
            MessageProcessorService.UnregisterMessageProcessor(c);
        }

        public void UnregisterMessageSend(Guid mid)
        {
            MessageProcessorService.UnregisterMessageSend(mid);
        }

        public ISpecificMessageProcessor FindMessageProcessor(CausalEventCategory c)
        {
            return MessageProcessorService.FindMessageProcessor(c);
        }

        public IMessageProcessorInteract GetMessageProcessorInteract()
        {
            return MessageProcessorService.GetMessageProcessorInteract();
        }

        public void Send(MessageHeader mh, IMMessage m)
        {
            MessageProcessorService.Send(mh, m);
        }

        public void CancelSend(CausalEventCategory category, Guid mid)
        {
            MessageProcessorService.CancelSend(category, mid);
        }

        /// <summary>
        /// Closing is one-shot: the service raises its closing flag first, so later calls return at
        /// once.
        /// </summary>
        public void Close()
        {
            MessageProcessorService.Close();
        }
        /// <summary>
        /// The two checks use different sources: sending status comes from the network channel,
        /// while receiving status comes from the receive pending map, which holds only messages
        /// with more than one fragment.
        /// </summary>
        public bool IsSending(Guid mid)
        {
            return MessageProcessorService.IsSendingMessage(mid);
        }

        public bool IsReceiving(Guid mid)
        {
            return MessageProcessorService.IsReceivingMessage(mid);
        }

        public void Dump(TextWriter t, IFormatProvider fp)
        {
            MessageProcessorService.Dump(t, fp);
        }
        #endregion //IMessageProcessorService Members
        // [/IMessageProcessorService]

        // [IMessageProcessor]
        #region IMessageProcessor Members
        public void Process(Object msg)
        {
            MessageProcessorService.Process(msg);
        }

        /// <summary>
        /// Records the message in the send pending map so that later Ask requests for missing
        /// fragments can be answered. A second call for the same message id renews the existing
        /// entry through GoOnSend instead of adding a new one.
        /// </summary>
        public void FragmentSent(MessageHeader h, IMMessage m)
        {
            MessageProcessorService.RegisterMessageSend(h, m);
        }

        string IMessageProcessor.Name
        {
            get { return "MessageProcessorService"; }
        }

        string IMessageProcessor.Description
        {
            get { return "Message processor service"; }
        }

        public void LostMessage(Guid mid, CausalEventCategory category)
        {
            MessageProcessorService.LostMessage(mid, category);
        }

        #endregion //IMessageProcessor Members
        // [/IMessageProcessor]
    }
}
