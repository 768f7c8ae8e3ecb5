using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.Exceptions
{
    /// <summary>
    /// A folder or document of that name already stands at that place.
    /// </summary>
    [Serializable]
    public class NotUniqueException : EltaNexException
    {
        public NotUniqueException(String m)
            : base(m)
        {
        }

        public NotUniqueException(String m, Exception inner)
            : base(m, inner)
        {
        }

        protected NotUniqueException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
