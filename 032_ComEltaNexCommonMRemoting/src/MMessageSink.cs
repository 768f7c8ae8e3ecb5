/*
 * A terminal remoting sink that sends one-way calls to a specific message processor rather than
 * running them locally. AsyncProcessMessage tags each message with the local time and the sink's
 * URI. ProcessMessage then serializes the message into a memory stream and passes it to the
 * processor's Send, along with a network header built from the thread message header. Synchronous
 * calls are refused. The dictionary and collection members store nothing.
 */
using System;
using System.IO;
using System.Collections;

using System.Runtime.Remoting.Messaging;
using SE = Com.EltaNex.Common;

namespace Com.EltaNex.Common.MRemoting
{
	public sealed class MMessageSink : IMessageSink, IDictionary
	{
        private readonly string m_uri;
        private readonly MessageProcessor.ISpecificMessageProcessor m_smp;

        #region Assert member

        public void AssertState()
        {
            SE.ToolBox.Assert.State(m_smp, "m_smp");
		}

		#endregion

        /// <summary>
        /// Both arguments are checked before being kept. AssertState later asserts on the
        /// processor.
        /// </summary>
        public MMessageSink(string mu, MessageProcessor.ISpecificMessageProcessor s)
		{
            SE.ToolBox.Assert.Argument(mu, "mu");
            SE.ToolBox.Assert.Argument(s, "s");
            m_uri = mu;
			m_smp = s;
		}

        #region IMessageSink

        IMessage IMessageSink.SyncProcessMessage(IMessage msg)
        {
            // Synchrone processing does not exist in MCast remoting, only async processing
            throw new InvalidOperationException(SE.Localization.LocalizedString.Get("invalid_operation"));
        }

		/// <summary>
		/// The sink chain ends here.
		/// </summary>
		IMessageSink IMessageSink.NextSink
		{
			get { return null; }
		}

		IMessageCtrl IMessageSink.AsyncProcessMessage(IMessage msg, IMessageSink replySink)
		{
			// Only calls without a reply sink pass this assertion, and the method always returns
			// null.
			SE.ToolBox.Assert.True(replySink == null);

            // Both entries are set before ProcessMessage serializes the message.
            msg.Properties["local_time"] = Common.TimeService.TimeManager.Now;
            msg.Properties["SE_Uri"] = m_uri;
            ProcessMessage(msg);
            return null;
        }

        #endregion;

        private void ProcessMessage(IMessage imCall)
        {
            SE.ToolBox.Assert.Argument(imCall, "imCall");
            AssertState();

            SE.Global.ThreadMessageHeader tmh;
            // The outgoing header's id, sender, group and recipient all come from this header, so
            // GetHeader must return a valid one.
            SE.ToolBox.Assert.IsValid(tmh = Global.ThreadMessageHeader.GetHeader());

            MemoryStream s = new MemoryStream();

            Serialization.SerializationHelper.SerializeObject(s, imCall);
            // The stream is rewound so whoever reads it starts at the first serialized byte
            // instead of its end.
            s.Seek(0, SeekOrigin.Begin);

            Console.Out.WriteLine(" [{0}] MMremoting message process: {1} \n", tmh.Id, imCall.Properties["__MethodName"]);
            // The same id and event type go into both the header and the wrapper.
            Network.MessageHeader mh = new Network.MessageHeader(tmh.Id, (byte)Network.MessageVersion.MESSAGE_V2, tmh.From, tmh.Group, tmh.To, SE.Global.CausalEventType.MulticastRemotingMessage);
            MessageProcessor.MMessageWrapper mMsg =new MessageProcessor.MMessageWrapper(tmh.Id, SE.Global.CausalEventType.MulticastRemotingMessage, s);
            m_smp.Send(mh, mMsg);
        }

        #region IDictionary

        /// <summary>
        /// Reads yield null, false or zero and writes are ignored, so nothing put into this
        /// dictionary can be read back.
        /// </summary>
        public bool IsReadOnly
		{
			get { return false; }
		}

        public IDictionaryEnumerator GetEnumerator()
        {
            return null;
        }

        public object this[object key]
        {
            get { return null; }
            set { return; }
        }

        public void Remove(object key)
        {
            return;
        }

        public bool Contains(object key)
        {
            return false;
        }

        public void Clear()
        {
            return;
        }

        public ICollection Values
        {
            get { return null; }
        }

        public void Add(object key, object value)
        {
            return;
        }

        public ICollection Keys
        {
            get { return null; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return null;
        }

        #endregion

        #region ICollection Members

        public bool IsSynchronized
        {
            get { return false; }
        }

        public int Count
        {
            get { return 0; }
        }

        public void CopyTo(Array array, int index)
        {
            return;
        }

        public object SyncRoot
        {
            get { return null; }
        }

        #endregion
    }
}
