using System;

namespace ZalreTix.Client
{
    /// <summary>
    /// Cannot connect to the server exception
    /// </summary>
    public class ClientConnectionException : PriroroClientException
    {
        /// <summary>
        /// The message is fixed; the cause is kept only as the inner exception.
        /// </summary>
        public ClientConnectionException(Exception inner) : base("Cannot connect to Server", inner)
        {
        }   


    }
}
