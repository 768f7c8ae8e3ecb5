/*
 * Exception type adding no state of its own; its constructors pass an optional message and inner
 * cause to Exception.
 */
using System;

namespace Com.EltaNex.Tools.Word
{
    public class WordHelperException : Exception
    {
        public WordHelperException()
        {
        }

        /// <summary>
        /// Keeps the underlying failure available as InnerException.
        /// </summary>
        public WordHelperException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public WordHelperException(string message)
            : base(message)
        {
        }
    }
}
