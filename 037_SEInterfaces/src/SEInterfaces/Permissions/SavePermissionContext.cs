/*
 * Carries state for saving permissions: the default permission that applied before the change, a
 * list of changed peers that starts empty, and an ApplySon flag that is false by default.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.CalneDex.Permissions;

namespace SEInterfaces.Permissions
{
    [Serializable]
    public class SavePermissionContext
    {
        /// <summary>
        /// The reference cannot be replaced, but callers add to and remove from its contents
        /// through ChangedPeers.
        /// </summary>
        private readonly List<IPeer> changedPeers;
        private bool applySon;
        private readonly Permission previousDefaultPermission;

        public Permission PreviousDefaultPermission
        {
            get { return previousDefaultPermission; }
        }

        public bool ApplySon
        {
            get { return applySon; }
            set { applySon = value; }
        }

        public SavePermissionContext(Permission previousDefaultPermission)
        {
            changedPeers = new List<IPeer>();
            applySon = false;
            this.previousDefaultPermission = previousDefaultPermission;
        }

        public List<IPeer> ChangedPeers
        {
            get { return changedPeers; }
        }
    }
}
