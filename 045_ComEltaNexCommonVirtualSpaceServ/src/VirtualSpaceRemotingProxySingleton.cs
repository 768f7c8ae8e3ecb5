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
    /// <summary>
    /// The method is given by name here, unlike the index used for invocation.
    /// </summary>
    public delegate void MethodInvocationLoggedHandler(Exception e, Guid mid, Guid gid, Guid fpid, Guid tpid, DateTime dt, Type t, Guid oid, string m, object[] args);
	public delegate void MethodInvokedHandler(Exception e, DateTime local, DateTime mbone, object key, Type t, string method_name, object []args);
    public delegate void MethodReplayedHandler(Exception e, DateTime local, DateTime mbone, object key, Type t, string method_name, object[] args);
    /// <summary>
    /// acid is the id of the acknowledging side, dt the time it gave the acknowledgement.
    /// </summary>
    public delegate void MethodInvocationAcknowledgedHandler(Exception e, DateTime local, DateTime mbone, Guid mid, Guid gid, Guid pid, Guid acid, DateTime dt);
    public delegate void MethodInvocationAcknowledgeSentHandler(Exception e, DateTime local, DateTime mbone, Guid mid, Guid pid, Guid cid, DateTime dt);

	public delegate void SynchronizationStartedHandler(DateTime dt);
    public delegate void SynchronizationEndedHandler(DateTime dt);
    /// <summary>
    /// Raised for one group, gid, while a synchronisation runs.
    /// </summary>
    public delegate void SynchronizationForGroupHandler(DateTime dt, Guid gid);

    public delegate void SyncRequestAcknowledgedHandler(Exception e, DateTime local, DateTime mbone, Guid gid, Guid pid, System.Collections.IList ml);
    public delegate void SyncRequestAcknowledgeGroupHandler(Exception e, DateTime local, DateTime mbone, Guid gid, Guid pid, System.Collections.IList ml);

    /// <summary>
    /// ml is null when the request failed or when no lookup was made.
    /// </summary>
    public delegate void SynchronizationAskedHandler(Exception e, DateTime local, DateTime mbone, Guid pid, Guid gid, System.Collections.IList ml);

    public delegate void PowerChangedHandler(PowerEventMode p, SystemPowerStatus s);
    /// <summary>
    /// Returns bool so a subscriber can answer whether the session may end.
    /// </summary>
    public delegate bool SessionEndingHandler(SessionEndReason r);
}
