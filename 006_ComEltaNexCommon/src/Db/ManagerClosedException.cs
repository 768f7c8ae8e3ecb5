/*
 * Serializable exception type with the usual constructors: none, a message, a message with an
 * inner exception, and the protected serialization constructor used to rebuild it when
 * deserialized.
 */
using System;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Exceptions;

namespace Com.EltaNex.Common.Db
{
    [Serializable]
    public class ManagerClosedException : EltaNexException
    {
        public ManagerClosedException()
        {
        }

        public ManagerClosedException(String m) 
            : base(m)
        {
        }

        protected ManagerClosedException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        { 
        }

        public ManagerClosedException(String m, Exception e)
            : base(m, e)
        {
        }
        
    }
}
