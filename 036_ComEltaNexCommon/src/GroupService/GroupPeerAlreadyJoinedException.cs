using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.GroupService
{
    /// <summary>
    /// This exception is thrown when a peer try to join a group in which he already joined
    /// </summary>
    [Serializable]
    public class GroupPeerAlreadyJoinedException : Com.EltaNex.Common.Exceptions.EltaNexException
    {
        /// <summary>
        /// ctor without parameters
        /// </summary>
        public GroupPeerAlreadyJoinedException()
            : base()
        {
        }

        /// <summary>
        /// ctor with message
        /// </summary>
        public GroupPeerAlreadyJoinedException(string m)
            : base(m)
        {
        }

        /// <summary>
        /// ctor with message
        /// </summary>
        /// <param name="m">message</param>
        /// <param name="e">exception</param>
        public GroupPeerAlreadyJoinedException(string m, Exception e)
            : base(m, e)
        {
        }

        /// <summary>
        /// desirilization
        /// </summary>
        protected GroupPeerAlreadyJoinedException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
