#region Using

#endregion

namespace Com.EltaNex.Common.Global
{
    #region MERGED

    public enum RelayState
    {
        /// <summary>
        /// Negative values mark certificate problems.
        /// </summary>
        InvalidCertificat = -2,

        CertificatNotFound = -1,

        Disconnected = 0,

        IsConnecting = 1,

        WaitingForAccept = 2,

        Connected = 3,

        WaitForReconnect = 4,

        WaitUserCredentials = 5,

        Disabled = 6,

        // names the relay client's and the monitoring pane's callers use
        Communication,
        Connecting,
        ConnectionRetries,
        Error,
        InitCommunication,
        TryingConnect,
        WaitForAcceptConnection,
        // the newer monitoring pane's names of the same states
        WaitForAccept = WaitForAcceptConnection,
        WaitNextTry = ConnectionRetries
    }

    #endregion
}
