using System;
using System.Collections.Generic;
using Com.EltaNex.Common.CalneDex.Permissions;

namespace ZalreTix.Remote.Dto
{
    /// <summary>
    /// The four rights on an object (read, write, delete, change the rights), as the bits
    /// RightEnum numbers them; Locked marks rights set explicitly for one peer.
    /// </summary>
    [Serializable]
    public class XPermission
    {
        public static readonly XPermission NONE = new XPermission(false, false, false, false);

        private int perm;

        public XPermission(bool canRead, bool canWrite, bool canDelete, bool canChange)
            : this(canRead, canWrite, canDelete, canChange, false)
        {
        }

        public XPermission(bool canRead, bool canWrite, bool canDelete, bool canChange, bool locked)
        {
            SetPerm(RightEnum.Read, canRead);
            SetPerm(RightEnum.Write, canWrite);
            SetPerm(RightEnum.Delete, canDelete);
            SetPerm(RightEnum.ChangeRight, canChange);
            Locked = locked;
        }

        public bool Locked { get; set; }
        public bool CanRead { get { return HasPerm(RightEnum.Read); } }
        public bool CanWrite { get { return HasPerm(RightEnum.Write); } }
        public bool CanDelete { get { return HasPerm(RightEnum.Delete); } }
        public bool CanChange { get { return HasPerm(RightEnum.ChangeRight); } }

        public bool HasPerm(RightEnum right)
        {
            return (perm & (1 << (int)right)) != 0;
        }

        public void SetPerm(RightEnum right, bool state)
        {
            if (state) perm |= 1 << (int)right;
            else perm &= ~(1 << (int)right);
        }

        /// <summary>The rights as the int a Permission keeps them.</summary>
        public static int GetIntFrom(XPermission p)
        {
            return p == null ? 0 : p.perm;
        }
    }

    /// <summary>
    /// The rights one peer has on one object (Guid.Empty peer: the default rights).
    /// </summary>
    [Serializable]
    public class XPeerObjectPermission
    {
        private readonly Guid objectId;
        private readonly Guid peerId;
        private readonly XPermission perm;

        public XPeerObjectPermission(Guid objectId, Guid peerId, XPermission perm)
        {
            this.objectId = objectId;
            this.peerId = peerId;
            this.perm = perm;
        }

        public Guid ObjectId { get { return objectId; } }
        public Guid PeerId { get { return peerId; } }
        public XPermission Perm { get { return perm; } }

        /// <summary>The first entry of the list for the peer, as Permission.ContainsPeer does.</summary>
        public static bool ContainsPeer(IList<XPeerObjectPermission> list, Guid pid, out XPeerObjectPermission perm)
        {
            perm = null;
            if (list == null) return false;
            foreach (XPeerObjectPermission p in list)
            {
                if (p != null && p.peerId == pid)
                {
                    perm = p;
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// What a save of permissions changes: the previous default rights, the peers whose rights
    /// changed and whether sub-objects take the rights too.
    /// </summary>
    [Serializable]
    public class XSavePermissionContext
    {
        private readonly XPeerObjectPermission previousDefaultPermission;
        private readonly List<Guid> changedPeers = new List<Guid>();

        public XSavePermissionContext(XPeerObjectPermission previousDefaultPermission)
        {
            this.previousDefaultPermission = previousDefaultPermission;
        }

        public XPeerObjectPermission PreviousDefaultPermission { get { return previousDefaultPermission; } }
        public List<Guid> ChangedPeers { get { return changedPeers; } }
        public bool ApplySon { get; set; }
    }
}
