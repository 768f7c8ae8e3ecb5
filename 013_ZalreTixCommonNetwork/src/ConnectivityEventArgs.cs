using System;
using Com.EltaNex.Common.Global;

namespace ZalreTix.Common.Network
{
    /// <summary>
    /// A change of the network the peer is reached on, as the server sends it to its clients
    /// (NetworkChanged); an error of the peer monitor carries its exception.
    /// </summary>
    [Serializable]
    public class ConnectivityEventArgs : EventArgs
    {
        public ConnectivityEventArgs(NetworkType networkType) : this(networkType, null, null) { }

        public ConnectivityEventArgs(NetworkType networkType, string message) : this(networkType, message, null) { }

        public ConnectivityEventArgs(NetworkType networkType, string message, Exception exception)
        {
            NetworkType = networkType;
            Message = message;
            Exception = exception;
        }

        public NetworkType NetworkType { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }
}
