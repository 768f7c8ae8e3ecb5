using System;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Exceptions;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// An object is not in the state the operation needs.
    /// </summary>
    [Serializable]
    public class InvalidStateException : EltaNexException
    {
        public InvalidStateException()
        {
        }

        public InvalidStateException(String m)
            : base(m)
        {
        }

        protected InvalidStateException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
