/*
 * Exception type for client-side errors, offering the usual message, inner-exception and
 * parameterless constructors.
 */
using System;
using System.Runtime.Serialization;

namespace ZalreTix.Client
{
    public class PriroroClientException : Exception
    {
        /// <summary>
        /// Rebuilds the exception from serialized data through the base serialization constructor.
        /// </summary>
        public PriroroClientException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public PriroroClientException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        public PriroroClientException(String message)
            : base(message)
        {
        }

        public PriroroClientException()
        {
        }
    }
}
