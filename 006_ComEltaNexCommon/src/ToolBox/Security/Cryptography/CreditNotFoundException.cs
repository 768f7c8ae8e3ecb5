using System;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Exceptions;

namespace Com.EltaNex.Common.ToolBox.Security.Cryptography
{
    /// <summary>
    /// No key is held for the group or peer.
    /// </summary>
    [Serializable]
    public class CreditNotFoundException : EltaNexException
    {
        public CreditNotFoundException()
        {
        }

        public CreditNotFoundException(String m)
            : base(m)
        {
        }

        protected CreditNotFoundException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
