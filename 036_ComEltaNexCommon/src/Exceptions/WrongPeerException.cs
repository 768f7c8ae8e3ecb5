/*
 * Declares a serializable exception derived from EltaNexException; each constructor passes its
 * arguments unchanged to the base and adds no state.
 */
using System;

namespace Com.EltaNex.Common.Exceptions
{
    [Serializable]
    public class WrongPeerException : EltaNexException
    {
        public WrongPeerException() { }
        public WrongPeerException(string m) : base(m) { }
        /// <summary>
        /// Used by runtime deserialization to rebuild the exception from its stored data.
        /// </summary>
        protected WrongPeerException(
          System.Runtime.Serialization.SerializationInfo i,
          System.Runtime.Serialization.StreamingContext c)
          : base(i, c) { }
        public WrongPeerException(string m, Exception e) : base(m, e) { }
    }
}
