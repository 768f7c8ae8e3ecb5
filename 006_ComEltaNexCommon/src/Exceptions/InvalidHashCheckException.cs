/*
 * Defines a serializable exception type with the usual three constructors, each passing its
 * arguments unchanged to EltaNexException.
 */
using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.Exceptions
{
    /// <summary>
    /// A received content does not match its hash.
    /// </summary>
    [Serializable]
    public class InvalidHashCheckException : EltaNexException
    {
        public InvalidHashCheckException()
        {
        }

        public InvalidHashCheckException(String m)
            : base(m)
        {
        }

        /// <summary>
        /// Rebuilds the exception when it is deserialized, as a [Serializable] exception needs.
        /// </summary>
        protected InvalidHashCheckException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
