/*
 * Declares the event delegate types used by the virtual space. Two of them, for a logged method
 * invocation and for a group synchronisation acknowledgement, take an Exception as their first
 * argument. The other two handle power changes and session ending, and the session-ending handler
 * returns a bool.
 */
using System;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.Configuration;
using System.Collections.Generic;
using Com.EltaNex.Common.SystemEventManagement;

namespace Com.EltaNex.Common.VirtualSpaceService
{
    public delegate void MethodInvocationLoggedHandler(Exception e, Guid mid, Guid gid, Guid fpid, Guid tpid, DateTime dt, Type t, Guid oid, string m, object[] args);


    public delegate void SyncRequestAcknowledgeGroupHandler(Exception e, DateTime local, DateTime mbone, Guid gid, Guid pid, System.Collections.IList ml);


    public delegate void PowerChangedHandler(PowerEventMode p, SystemPowerStatus s);
    public delegate bool SessionEndingHandler(SessionEndReason r);
}
