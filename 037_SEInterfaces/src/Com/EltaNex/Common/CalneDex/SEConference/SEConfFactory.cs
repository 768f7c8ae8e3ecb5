using System;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.CalneDex.SEConference
{
    /// <summary>
    /// Builds the conference messages a peer sends (a text from its author).
    /// </summary>
    public static class SEConfFactory
    {
        /// <summary>
        /// Neither argument is checked: a null text or peer is stored as given and comes back from
        /// MessageContent or FromPeer.
        /// </summary>
        public static SEConfMessage CreateMessage(string text, IPeer from)
        {
            return new SEConfTextMessage(text, from);
        }

        /// <summary>
        /// Both fields are serialized with the message, so the peer object passed in must be
        /// serializable as well.
        /// </summary>
        [Serializable]
        private sealed class SEConfTextMessage : SEConfMessage
        {
            private readonly string text;
            private readonly IPeer from;

            public SEConfTextMessage(string text, IPeer from)
            {
                this.text = text;
                this.from = from;
            }

            public override IPeer FromPeer { get { return from; } }
            public override Object MessageContent { get { return text; } }
        }
    }
}
