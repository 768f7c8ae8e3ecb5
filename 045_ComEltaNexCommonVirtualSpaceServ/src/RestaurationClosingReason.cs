/*
 * Lists why a restauration entry was closed; IRestaurationEntry exposes it through its settable
 * ClosingCause.
 */
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;
using System.Timers;


namespace Com.EltaNex.Common.VirtualSpaceService
{
    public enum RestaurationClosingReason
    {
        Normal,
        Collision
    }
}
