/*
 * Decides, for a group or peer shown in a checkable list, whether it counts as already known to
 * the peer monitor and whether its row may be edited. CreateManager picks a nested subclass from
 * the object's runtime type. Each subclass answers IsKnown from the shared peerMonitor and Enabled
 * from the object's own flags and status. Both properties are recomputed on every read, so a
 * manager reflects the object's current state rather than a snapshot.
 */
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using PeerCharacteristics = ZalreTix.Remote.XPeerCharacteristics;
using GroupCharacteristics = ZalreTix.Remote.XGroupCharacteristics;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    public abstract class CheckStateManager
    {
        protected IXPeerMonitor peerMonitor;
        protected CheckStateManager(IXPeerMonitor peerMonitor)
        {
            this.peerMonitor = peerMonitor;
        }

        /// <summary>
        /// XGroup is tested before XPeer. Any other type, and a null object (for which both type
        /// tests fail), throws ArgumentOutOfRangeException.
        /// </summary>
        public static CheckStateManager CreateManager(IXObject xObj, IXPeerMonitor peerMonitor)
        {
            if (xObj is XGroup)
                return new XGroupCheckStateManager(peerMonitor, (XGroup)xObj);
            else if (xObj is XPeer)
                return new XPeerCheckStateManager(peerMonitor, (XPeer)xObj); 
            else
                throw new System.ArgumentOutOfRangeException("xObj");
        }
        
        public abstract bool IsKnown { get; }
        public abstract bool Enabled { get; }

        class XGroupCheckStateManager : CheckStateManager
        {
            readonly XGroup group;

            public XGroupCheckStateManager(IXPeerMonitor peerMonitor, XGroup group) : base(peerMonitor)
            {
                this.group = group;
            }

            public override bool IsKnown
            {
                get 
                { 
                    return peerMonitor.IsKnownPeer(group.Id);
                }
            }

            public override bool Enabled
            {
                // Starts enabled, and a public group is disabled first of all. Otherwise, when
                // AmRegistered is null, a revoked membership disables it and a left one keeps it
                // enabled. A non-null AmRegistered leaves it enabled.
                get 
                {
                    bool enabled = true;
                    if (((int)group.Characteristics & (int)GroupCharacteristics.PublicGroup) == (int)GroupCharacteristics.PublicGroup)
                    {
                        enabled = false;
                    }
                    else if (group.AmRegistered == null)
                    {
                        if (group.AmRevoked)
                            enabled = false;
                        else if (group.AmLeft)
                            enabled = true;
                    }
                    return enabled;
                }
            }
        }

        class XPeerCheckStateManager : CheckStateManager
        {
            readonly XPeer peer;
            public XPeerCheckStateManager(IXPeerMonitor peerMonitor, XPeer peer) : base(peerMonitor)
            {
                this.peer = peer;
            }

            public override bool IsKnown
            {
                get
                {
                    // Known only when the monitor knows the peer id and the NotMyC flag bit is
                    // clear.
                    return (peerMonitor.IsKnownPeer(peer.Id) && ((int)peer.Characteristics & (int)PeerCharacteristics.NotMyC) == 0);
                }
            }

            public override bool Enabled
            {
                get
                {
                    // Disabled when either the Revoked or the BlackListed bit is set; for example,
                    // flags carrying only BlackListed give false.
                    return !(((int)peer.Characteristics & (int)PeerCharacteristics.Revoked) == (int)PeerCharacteristics.Revoked || ((int)peer.Characteristics & (int)PeerCharacteristics.BlackListed) == (int)PeerCharacteristics.BlackListed);
                    
                }
            }
        }
    }
}
