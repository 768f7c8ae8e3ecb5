/*
 * Serializable snapshot of an overall download state, holding sizes, counts, a progress value and
 * a completion flag. Each value is fixed by the constructor, and there are no setters.
 */
using System;

namespace SEInterfaces
{
    [Serializable]
    public class GlobalProgressState
    {
        private readonly long totalSize;
        private readonly int count;
        private readonly long progress;
        private readonly int completedReleases;
        private readonly long downloadedSize;
        private readonly bool isComplete;

        /// <summary>
        /// Values are stored exactly as passed. Nothing checks that they agree with each other, for
        /// example that downloadedSize is at most totalSize or that completedReleases is at most
        /// count.
        /// </summary>
        public GlobalProgressState(long totalSize, int count, long progress, int completedReleases, long downloadedSize, bool isComplete)
        {
            this.totalSize = totalSize;
            this.count = count;
            this.progress = progress;
            this.completedReleases = completedReleases;
            this.downloadedSize = downloadedSize;
            this.isComplete = isComplete;
        }

        public bool IsComplete
        {
            get {return isComplete; }
        }

        public long DownloadedSize
        {
            get { return downloadedSize; }
        }

        public int CompletedReleases
        {
            get { return completedReleases; }
        }

        public long TotalSize
        {
            get { return totalSize; }
        }

        public int Count
        {
            get { return count; }
        }

        public long Progress
        {
            get { return progress; }
        }
    }
}
