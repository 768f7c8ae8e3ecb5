#region Using

using System;
using System.Security.Cryptography.X509Certificates;
using MonoTorrent.BEncoding;

#endregion

namespace Com.EltaNex.Common.Global
{
    #region MERGED

    ///<summary>
    /// Interface for driving a relay function for accept No:Reply 
    ///</summary>
    public interface IRelayManager
    {
        /// <summary>
        /// Raised when the relay connection fails.
        /// </summary>
        event EventHandler<MonitorErrorArgs> ConnectionError;
        /// <summary>
        /// Time of the next automatic reconnect attempt.
        /// </summary>
        DateTime NextConnectionRetry { get; }
        bool IsConnected { get; }
        bool IsRunning { get; }
        /// <summary>
        /// The relay server with the relay's state, its message and the seconds before the next
        /// try (the monitoring pane reads it).
        /// </summary>
        ZalreTix.Common.Network.RelayServer RelayServer { get; }
        X509Certificate2 Certificate { get; }
        void ForceReconnect();
        void UpdateRelayConnection(RelayServer relay);
        bool CheckConnectivity();
        /// <summary>
        /// Sends a request to the meeting point and returns the bencoded reply; timeOut limits the
        /// wait.
        /// </summary>
        IBEncodedValue AskToMeetingPoint(string req, int timeOut);
    }
    #endregion
}
