using System;

using Com.EltaNex.Common.Network;

namespace Com.EltaNex.Common.MessageProcessor
{
    /// <summary>
    /// Singleton class to access the unique instance of the one object implementing the IMessageProcessorService interface.
    /// </summary>
    public sealed class MessageProcessorServiceSingleton
    {
        static private IMessageProcessorService instance;

        /// <summary>
        /// The only access to the MessageProcessorService.
        /// </summary>
        /// <returns>A reference to the MessageProcessorService instance</returns>
        static public IMessageProcessorService Get(IMessageProcessorInteract interact, NetworkChannel n)
        {
            // The first call creates the instance with the given interact and channel. Later calls
            // reuse it and ignore interact.
            lock (typeof(MessageProcessorServiceSingleton))
            {
                if (instance == null)
                    instance = new MessageProcessorManager(interact, n);
            }
            // A channel with no processor is attached to the shared instance on every call, not
            // only on the first.
            if (n != null && n.MessageProcessor == null)
                n.MessageProcessor = (IMessageProcessor)instance;
            return instance;
        }

        /// <summary>
        /// Throws until the other overload has created the instance.
        /// </summary>
        static public IMessageProcessorService Get()
        {
            lock (typeof(MessageProcessorServiceSingleton))
            {
                if (instance == null)
                    throw new System.InvalidOperationException("not_initialized");
            }
            return instance;
        }
    }
}
