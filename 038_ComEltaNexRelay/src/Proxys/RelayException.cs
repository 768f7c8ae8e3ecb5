using System;

namespace Com.EltaNex.Relay.Proxys
{
    /// <summary>
    /// The relay connection ended (stream closed or cut in the middle of a frame).
    /// </summary>
    public class RelayException : Exception
    {
        public RelayException(string message)
            : base(message)
        {
        }
    }
}
