using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.GroupService
{
    /// <summary>
    /// this exception is raised when there is no moderator for a group
    /// </summary>
    [Serializable]
    public class NoModeratorException : Com.EltaNex.Common.Exceptions.EltaNexException
    {
        /// <summary>
        /// ctor without parameters
        /// </summary>
        public NoModeratorException()
            : base()
        {
        }

        /// <summary>
        /// ctor with message
        /// </summary>
        public NoModeratorException(string m)
            : base(m)
        {
        }

        /// <summary>
        /// ctor with message
        /// </summary>
        /// <param name="m">message</param>
        /// <param name="e">exception</param>
        public NoModeratorException(string m, Exception e)
            : base(m, e)
        {
        }

        /// <summary>
        /// desirilization
        /// </summary>
        protected NoModeratorException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
