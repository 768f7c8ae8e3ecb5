using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.Exceptions
{
    /// <summary>
    /// This exception is thrown when the check-in operation failed.
    /// </summary>
    [Serializable]
    public class InvalidCheckInException : EltaNexException
    {
        /// <summary>
        /// ctor without parameters
        /// </summary>
        public InvalidCheckInException()
            : base()
        {
        }

        /// <summary>
        /// ctor with message
        /// </summary>
        /// <param name="m">message</param>
        public InvalidCheckInException(string m)
            : base(m)
        {
        }

        /// <summary>
        /// ctor with message
        /// </summary>
        /// <param name="m">message</param>
        /// <param name="e">exception</param>
        public InvalidCheckInException(string m, Exception e)
            : base(m, e)
        {
        }

        /// <summary>
        /// desirilization
        /// </summary>
        protected InvalidCheckInException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
