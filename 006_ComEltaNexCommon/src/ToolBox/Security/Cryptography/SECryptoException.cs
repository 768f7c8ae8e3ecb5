using System;
using System.Runtime.Serialization;
using Com.EltaNex.Common.Exceptions;

namespace Com.EltaNex.Common.ToolBox.Security.Cryptography
{
    /// <summary>
    /// Crypted data does not match its hash or key.
    /// </summary>
    [Serializable]
    public class SECryptoException : EltaNexException
    {
        public SECryptoException()
        {
        }

        public SECryptoException(String m)
            : base(m)
        {
        }

        protected SECryptoException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        {
        }
    }
}
