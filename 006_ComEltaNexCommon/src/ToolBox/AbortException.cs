/*
 * Defines a serializable exception with the three usual constructors, each handing its arguments
 * unchanged to EltaNexException.
 */
using System;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Exceptions;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// The user or the caller aborted the operation.
    /// </summary>
    [Serializable]
    public class AbortException : EltaNexException
    {
        public AbortException()
        {
        }

        public AbortException(String m)
            : base(m)
        {
        }

        /// <summary>
        /// Restores the exception from serialized data, which the [Serializable] mark needs.
        /// </summary>
        protected AbortException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
