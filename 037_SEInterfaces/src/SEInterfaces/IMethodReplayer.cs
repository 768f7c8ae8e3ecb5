/*
 * Checks whether a redo log entry can be acknowledged and replays its method invocation.
 */
using System;
using System.Windows.Forms;

using Com.EltaNex.Common.VirtualSpaceService;

namespace SEInterfaces
{
    public interface IMethodReplayer
    {
        bool CanAck(IRedoLogEntry re);
        bool ReplayMethodInvoke(IRedoLogEntry rle, Guid fpid);
    }
}
