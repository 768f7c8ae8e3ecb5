using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.Exceptions
{
    /// <summary>
    /// This exception is thrown when the user tries to operate in a group he didn't joined.
    /// </summary>
    [Serializable]
    public class InvalidGroupException : EltaNexException
    {
        /// <summary>
        /// ctor without parameters
        /// </summary>
        public InvalidGroupException()
            : base()
        {
        }

        /// <summary>
        /// ctor with message
        /// </summary>
        /// <param name="m">message</param>
        public InvalidGroupException(string m)
            : base(m)
        {
        }

        /// <summary>
        /// ctor with message
        /// </summary>
        /// <param name="m">message</param>
        /// <param name="e">exception</param>
        public InvalidGroupException(string m, Exception e)
            : base(m, e)
        {
        }

        /// <summary>
        /// desirilization
        /// </summary>
        protected InvalidGroupException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
