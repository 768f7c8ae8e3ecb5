using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.Exceptions
{
    /// <summary>
    /// Base of the product's own exceptions.
    /// </summary>
    [Serializable]
    public class EltaNexException : Exception
    {
        public EltaNexException()
        {
        }

        public EltaNexException(String m)
            : base(m)
        {
        }

        /// <summary>
        /// Deserialization needs this constructor. Subclasses with their own fields chain to it.
        /// </summary>
        protected EltaNexException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }

        public EltaNexException(String m, Exception e)
            : base(m, e)
        {
        }
    }
}
