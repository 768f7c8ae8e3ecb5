using System;
using System.Collections.Generic;
using System.Threading;
using Com.EltaNex.Common.TimeService;

namespace Com.EltaNex.Common.VirtualSpaceService
{
    internal class PeerSyncState
    {
        public List<Guid> LastSentSync
        {
            get { return lastSentSync; }
            set { lastSentSync = value; }
        }
        
        private List<Guid> lastSentSync = new List<Guid>();
        /// <summary>
        /// Minus one means no sync has completed yet, so any tracker update with ticks of zero or
        /// more asks for a sync.
        /// </summary>
        private long lastCompleteSync = -1;
        /// <summary>
        /// Should a sync be looked for with this peer
        /// </summary>
        /// <param name="lastSyncT">last tracker update ticks</param>
        public bool ShouldLookForSync(long lastSyncT)
        {
            // Equal ticks do not ask for a sync; only a strictly newer tracker update does.
            return lastSyncT > lastCompleteSync;
        }
        /// <summary>
        /// Marks the sync as complete at the current time
        /// </summary>
        public void SetSyncComplete()
        {
            // Stores the completion time so that only tracker updates after this moment ask for
            // another sync.
            Interlocked.Exchange(ref lastCompleteSync, TimeManager.Now.Ticks);
        }
        /// <summary>
        /// Resets the completed sync so that the next check looks for a sync
        /// </summary>
        public void ResetSyncComplete()
        {
            Interlocked.Exchange(ref lastCompleteSync, -1);
        }
        
        
        /// <summary>
        /// Guards only the checking flag; the sync list and completion ticks do not use it.
        /// </summary>
        private object syncLock = new object();

        private bool amICheckingForSync = false;

        public bool AmICheckingForSync
        {
            get 
            {
                lock (syncLock)
                {
                    return amICheckingForSync;
                }
            }
            set 
            {
                lock (syncLock)
                {
                    amICheckingForSync= value;
                }
            }
        }
        
    }
}
