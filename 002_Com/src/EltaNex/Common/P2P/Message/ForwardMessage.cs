using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.P2P.Message
{
    /// <summary>
    /// A redo-log entry for another peer, sent through a neighbour: a ReplayMessage under its own type byte.
    /// </summary>
    public class ForwardMessage : ReplayMessage
    {
        public new const byte MessageId = 0x84;

        public ForwardMessage()
        {
        }

        public ForwardMessage(IRedoLogEntry msg) : base(msg)
        {
        }

        protected override byte TypeByte
        {
            get { return MessageId; }
        }
    }
}
