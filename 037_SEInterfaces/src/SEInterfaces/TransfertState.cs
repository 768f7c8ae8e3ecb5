using System;

namespace SEInterfaces
{
    /// <summary>
    /// How many contents this peer is downloading and uploading right now.
    /// </summary>
    [Serializable]
    public class TransfertState
    {
        private readonly int activeDownload;
        private readonly int activeUpload;

        public TransfertState(int activeDownload, int activeUpload)
        {
            this.activeDownload = activeDownload;
            this.activeUpload = activeUpload;
        }

        public int ActiveDownload { get { return activeDownload; } }
        public int ActiveUpload { get { return activeUpload; } }
    }
}
