/*
 * Models one access entry that links a document or folder and a peer to an integer of right bits.
 * Each bit's position comes from the entries in Rights.RightsList. ContainsPeer finds a peer's
 * entry in a list. The equality operators and Equals compare all three stored values. setPerm and
 * hasPerm turn single bits on, off, or test them.
 */
using System;
using System.Collections.Generic;

namespace Com.EltaNex.Common.CalneDex.Permissions
{
    [Serializable]
    public class Permission
    {
        /// <summary>
        /// Stored value meaning the right is taken from the parent folder.
        /// </summary>
        public const int _INHERIT_RIGHT_FOLDER = -1;

        /// <summary>
        /// Identifier of the document or folder the entry applies to. It can be changed later
        /// through ConcernedObject, unlike peer.
        /// </summary>
        private Guid docOrFold;
        private readonly Guid peer;
        /// <summary>
        /// Bit field where bit n (mask 1 &lt;&lt; n) holds the right whose Position is n. With
        /// _INHERIT_RIGHT_FOLDER (-1) every bit is set, so hasPerm reports true for every right on
        /// that value.
        /// </summary>
        private int perm = 0;

        public Permission(Guid DocOrFold, Guid Peer, int Permission)
        {
            perm = Permission;
            docOrFold = DocOrFold;
            peer = Peer;
        }

        public Guid ConcernedObject
        {
            get { return docOrFold; }
            set { docOrFold = value; }
        }

        public Guid ConcernedPeer
        {
            get { return peer; }
        }

        public int Perm
        {
            get { return perm; }
            set { perm = value; }
        }

        /// <summary>
        /// Scans in list order and returns the first entry whose peer matches, skipping null
        /// entries. A null or empty list, or no match, gives false with perm left null.
        /// </summary>
        public static bool ContainsPeer(IList<Permission> lstPerm, Guid pid, out Permission perm)
        {
            bool ret = false;
            perm = null;
            if (lstPerm!=null && lstPerm.Count>0)
            {
                foreach (var item in lstPerm)
                {
                    if(item!=null && item.peer==pid)
                    {
                        perm = item;
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Two null operands are equal and one null operand is unequal. The casts to object keep
        /// these null checks from calling this operator again. Otherwise the right bits, the object
        /// and the peer must all match.
        /// </summary>
        public static bool operator ==(Permission a, Permission b)
        {
            if ((object)a == null && (object)b != null) return false;
            if ((object)a == null && (object)b == null) return true;
            if ((object)a != null && (object)b == null) return false;
            return (a.Perm == b.Perm) && (a.ConcernedObject == b.ConcernedObject) && (a.ConcernedPeer == b.ConcernedPeer);

        }

        /// <summary>
        /// Exact negation of operator ==, with the same null handling and the same three fields
        /// compared.
        /// </summary>
        public static bool operator !=(Permission a, Permission b)
        {
            if ((object)a == null && (object)b != null) return true;
            if ((object)a == null && (object)b == null) return false;
            if ((object)a != null && (object)b == null) return true;
            return ((a.Perm != b.Perm) || (a.ConcernedObject != b.ConcernedObject) || (a.ConcernedPeer != b.ConcernedPeer));
        }

        /// <summary>
        /// Returns false for null and for anything that is not a Permission. Other values are
        /// compared with operator ==.
        /// </summary>
        public override bool Equals(object p)
        {
            if (p == null)
            {
                return false;
            }
            if (!(p is Permission))
            {
                return false;
            }
            return (Permission)p == this;
        }

        /// <summary>
        /// Changes the bit only when RightsList holds an entry with that position, so values
        /// outside positions 0 to 3 leave perm unchanged. Adding or subtracting the mask works
        /// because the bit is first checked to be in the opposite state. Example: perm 5 (bits 0
        /// and 2) with position 1 turned on: bit 1 is clear, so 2 is added and perm becomes 7.
        /// </summary>
        public void setPerm(RightEnum i , bool state)
        {
            foreach (var item in Rights.RightsList)
            {
                if (item.Position == (int)i)
                {
                    if ((perm & (1 << item.Position)) == (state ? 0 : 1) * (1 << item.Position))
                        perm += (state ? 1 : -1) * (1 << item.Position);
                }
            }
        }

        /// <summary>
        /// Unlike setPerm, the position is not checked against RightsList. Any bit of perm can be
        /// tested.
        /// </summary>
        public bool hasPerm(RightEnum i)
        {
            return (perm & (1 << (int)i)) == (1 << (int)i);
        }
    }
}
