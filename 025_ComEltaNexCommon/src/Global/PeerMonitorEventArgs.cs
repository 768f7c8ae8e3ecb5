using System;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// A peer went online or offline.
    /// </summary>
    [Serializable]
    public class PeerStateEventArgs : EventArgs
    {
        private readonly Guid peerId;
        private readonly bool? isOnline;

        public PeerStateEventArgs(Guid peerId, bool isOnline)
        {
            this.peerId = peerId;
            this.isOnline = isOnline;
        }

        public Guid PeerId { get { return peerId; } }
        public bool? IsOnline { get { return isOnline; } }
    }

    /// <summary>
    /// State of the connection to the relay, with its message and, while waiting, the seconds
    /// before the next try.
    /// </summary>
    [Serializable]
    public class RelayStateEventArgs : EventArgs
    {
        private readonly RelayServer relayServer;
        private readonly RelayState state;
        private readonly string message;
        private readonly int nextTime;

        public RelayStateEventArgs(RelayServer relayServer, RelayState state) : this(relayServer, state, string.Empty) { }

        public RelayStateEventArgs(RelayServer relayServer, RelayState state, string message)
        {
            this.relayServer = relayServer;
            this.state = state;
            this.message = message;
        }

        public RelayStateEventArgs(RelayServer relayServer, RelayState state, int nextTime) : this(relayServer, state, string.Empty)
        {
            this.nextTime = nextTime;
        }

        public RelayServer RelayServer { get { return relayServer; } }
        public RelayState State { get { return state; } }
        public string Message { get { return message; } }
        public int NextTime { get { return nextTime; } }
    }

    /// <summary>
    /// The reachability of one network changed.
    /// </summary>
    [Serializable]
    public class ConnectivityEventArgs : EventArgs
    {
        private readonly NetworkType networkType;
        private readonly string message;
        private readonly Exception exception;

        public ConnectivityEventArgs(NetworkType networkType, string message) : this(networkType, message, null) { }

        public ConnectivityEventArgs(NetworkType networkType, string message, Exception exception)
        {
            this.networkType = networkType;
            this.message = message;
            this.exception = exception;
        }

        public NetworkType NetworkType { get { return networkType; } }
        public string Message { get { return message; } }
        public Exception Exception { get { return exception; } }
    }

    /// <summary>
    /// An error of the monitor or of the relay connection.
    /// </summary>
    [Serializable]
    public class MonitorErrorArgs : EventArgs
    {
        private readonly string message;
        private readonly Exception exception;

        public MonitorErrorArgs(string message, Exception exception)
        {
            this.message = message;
            this.exception = exception;
        }

        public string Message { get { return message; } }
        public Exception Exception { get { return exception; } }
    }

    /// <summary>
    /// The meeting point refused this peer's licence.
    /// </summary>
    [Serializable]
    public class LicenseRejectedArgs : EventArgs
    {
    }

    /// <summary>
    /// A peer or a group started or stopped being monitored.
    /// </summary>
    [Serializable]
    public class MonitorStateEventArgs : EventArgs
    {
        private readonly Guid id;
        private readonly bool isMonitored;

        public MonitorStateEventArgs(Guid id, bool isMonitored)
        {
            this.id = id;
            this.isMonitored = isMonitored;
        }

        public Guid Id { get { return id; } }
        public bool IsMonitored { get { return isMonitored; } }
    }

    /// <summary>
    /// Messages wait for a peer; IsRelayed tells whether they go through the relay.
    /// </summary>
    public class SendingEventArgs : EventArgs
    {
        private readonly bool isRelayed;

        public SendingEventArgs(bool isRelayed)
        {
            this.isRelayed = isRelayed;
        }

        public bool IsRelayed { get { return isRelayed; } }
    }
}
