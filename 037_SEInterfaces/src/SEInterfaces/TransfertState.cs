using System;
using System.Collections.Generic;

namespace SEInterfaces
{
    /// <summary>
    /// How many contents this peer is downloading and uploading right now, and each of them
    /// (002 UniCastTransferManager.GetTransfertInfo).
    /// </summary>
    [Serializable]
    public class TransfertState
    {
        /// <summary>
        /// The counts are fixed at construction and are not taken from the lists, which start empty
        /// and are filled by the caller; the two can differ.
        /// </summary>
        private readonly int activeDownload;
        private readonly int activeUpload;
        private readonly List<TransfertInfo> downloads = new List<TransfertInfo>();
        private readonly List<TransfertInfo> uploads = new List<TransfertInfo>();

        public TransfertState(int activeDownload, int activeUpload)
        {
            this.activeDownload = activeDownload;
            this.activeUpload = activeUpload;
        }

        public int ActiveDownload { get { return activeDownload; } }
        public int ActiveUpload { get { return activeUpload; } }
        public List<TransfertInfo> Downloads { get { return downloads; } }
        public List<TransfertInfo> Uploads { get { return uploads; } }
    }

    /// <summary>
    /// One content being sent or received.
    /// </summary>
    [Serializable]
    public class TransfertInfo
    {
        /// <summary>
        /// Public fields, so they are serialized with the object and anyone holding it can change
        /// them.
        /// </summary>
        public bool Uploading;
        public bool Downloading;
        public double PercentComplete;
        public Guid ContentId;
        public double DownloadSpeed;
        public double UploadSpeed;
        public string State;
        public long Size;
        /// <summary>
        /// Both peer lists start empty and never null, so callers can add to them straight away.
        /// </summary>
        public List<Guid> AvailablePeers = new List<Guid>();
        public List<Guid> ConnectedPeers = new List<Guid>();

        /// <summary>
        /// Size is not set here; it stays 0 unless it is assigned afterwards.
        /// </summary>
        public TransfertInfo(bool uploading, bool downloading, double percentComplete, Guid contentId, double downloadSpeed, double uploadSpeed, string state)
        {
            Uploading = uploading;
            Downloading = downloading;
            PercentComplete = percentComplete;
            ContentId = contentId;
            DownloadSpeed = downloadSpeed;
            UploadSpeed = uploadSpeed;
            State = state;
        }
    }
}
