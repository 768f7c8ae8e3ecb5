using System;

using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.VirtualSpaceService
{
    /// <summary>
    /// One recorded method call that can be replayed on another peer to keep copies in step.
    /// </summary>
    public interface IRedoLogEntry
    {
        /// <summary>
        /// True when the entry is being replayed rather than first executed.
        /// </summary>
        bool IsReplay { get; }
        /// <summary>
        /// Identifier of the message carrying this call.
        /// </summary>
        Guid MessageId { get; }
        /// <summary>
        /// Group in which the call applies.
        /// </summary>
        Guid Group { get; }
        /// <summary>
        /// person who does the call
        /// </summary>
        Guid From { get; }
        /// <summary>
        /// person who did receive the call
        /// </summary>
        Guid To { get; }
        /// <summary>
        /// When the call was first made.
        /// </summary>
        DateTime InvocationDate { get; }
        /// <summary>
        /// Interface.ID
        /// </summary>
        Guid TypeId { get; }
        /// <summary>
        /// Object or Class ID
        /// </summary>
        Guid ObjectId { get; }
        /// <summary>
        /// method replayer
        /// </summary>
        int MethodIndex { get; }
        /// <summary>
        /// Arguments
        /// </summary>
        byte[] Args { get; }
        /// <summary>
        /// Hash of Args, stored with them.
        /// </summary>
        byte[] ArgsHash { get; }
        /// <summary>
        /// if there is a chance to have a local method, i.e. updates done only locally
        /// </summary>
        bool Local { get; }
        /// <summary>
        /// set by RedoLogService
        /// </summary>
        /// <param name="tpid"></param>
        void ReCryptArguments(Guid tpid);
        /// <summary>
        /// set by RedoLogService
        /// </summary>
        /// <returns></returns>
        object[] UnCryptArguments();
        /// <summary>
        /// If an ack is expected to confirm that the message has been received
        /// </summary>
        bool CanAck { get; set; }
        /// <summary>
        /// log when message not received
        /// </summary>
        int LastInvalidReplay { get; set; }
        /// <summary>
        /// can replay
        /// </summary>
        Test CanReplayDelegate { get; set; }
    }
}
