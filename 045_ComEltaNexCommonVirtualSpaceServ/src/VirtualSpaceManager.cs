/*
 * Implements the peer's virtual space service. It forwards method invocations, acknowledgements,
 * synchronization requests and file requests to the remoting proxy, and it runs incoming or
 * replayed invocations against the object service. Init must run before most members, because it
 * builds the object service, redo log service, MessageInteract, remoting proxy, file transfer
 * service and SynchroManager and hooks their events. Most outgoing calls first set a
 * ThreadMessageHeader on the current thread, which the invoke paths and event raisers later read
 * through ThreadMessageHeader.GetHeader. Incoming and replayed calls go through Invoke, which
 * drops a message id already held in m_is_invoking; PostProcessInvoke then logs them to the redo
 * log and may acknowledge them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using System.Security.Cryptography;
using System.Data;
using System.Collections;

using SEInterfaces;

using Microsoft.Win32;

using Com.EltaNex.Common.CoreEngine;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.MessageProcessor;
using Com.EltaNex.Common.MRemoting;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.P2P;
using Com.EltaNex.Common.Serialization;
using Com.EltaNex.Common.SystemEventManagement;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.Configuration;

namespace Com.EltaNex.Common.VirtualSpaceService
{
	/// <summary>
	/// Signature of the MethodInvoked event. local and mbone come from the current thread's header
	/// via GetDates, and e is null when the invocation succeeded.
	/// </summary>
	public delegate void MethodInvokedHandler(Exception e, DateTime local, DateTime mbone, object key, Type t, string method_name, object[] args);
	/// <summary>
	/// Same shape as MethodInvokedHandler, raised after a redo log entry is replayed; e carries the
	/// exception when the replay threw.
	/// </summary>
	public delegate void MethodReplayedHandler(Exception e, DateTime local, DateTime mbone, object key, Type t, string method_name, object[] args);
	/// <summary>
	/// Called when the peer receives an acknowledge for a group sync. request.
	/// </summary>
	public delegate void SyncRequestAcknowledgedHandler(Exception e, DateTime local, DateTime mbone, Guid gid, Guid pid, IList mids);
	/// <summary>
	/// Called when the peer is asked by another for a synchronization.
	/// </summary>
	public delegate void SynchronizationAskedHandler(Exception e, DateTime local, DateTime mbone, Guid pid, Guid gid, IList mids);
	/// <summary>
	/// Called when the peer has received an acknowledge for a method optimistic invocation.
	/// </summary>
	public delegate void MethodInvocationAcknowledgedHandler(Exception e, DateTime local, DateTime mbone, Guid mid, Guid gid, Guid fid, Guid tid, DateTime dt);
	/// <summary>
	/// Called when the peer is sending an acknowledge for a method optimistic invocation.
	/// </summary>
	public delegate void MethodInvocationAcknowledgeSentHandler(Exception e, DateTime local, DateTime mbone, Guid mid, Guid gid, Guid tid, DateTime dt);
	/// <summary>
	/// Called when the peer has started a synchronization.
	/// </summary>
	public delegate void SynchronizationStartedHandler(DateTime global_time);
	/// <summary>
	/// Called when the peer has ended a synchronization.
	/// </summary>
	public delegate void SynchronizationEndedHandler(DateTime global_time);
	/// <summary>
	/// Called when the peer has started a synchronization for a given group.
	/// </summary>
	public delegate void SynchronizationForGroupHandler(DateTime global_time, Guid gid);


	/// <summary>
	/// Specification of the VirtualSpaceManager object.
	///  
	/// This object is used to manage the distribution of an algebraic structure.
	/// This object which provides the service to manage the virtual space (such as group synchronization, 
	/// object creation of a specified type) is a part of the virtual space service engine.
	/// <p>
	/// The virtual space service engine is a peer to peer distributed communication system which 
	/// allows the communication between the business object storing the algebraic structues. 
	/// </p>
	/// <p>
	/// Presentation and business layer should use two publics services :
	/// <ul>
	/// 	<li>this virtual space manager service which allows to manage the structure of the virtual space</li>
	/// 	<li>an object service which allows to manage objects distributed the virtual space </li>
	/// 	(@see Com.EltaNex.Common.VirtualSpaceService.ObjectService.ObjectService)
	/// </ul>
	/// </p>
	/// <p>
	/// You can register type with the method Register in object service.
	/// You must define the interface associated to your object type and specify the attributes replicate, distributed, factory 
	/// and interceptable to your interface.
	/// </p>
	/// <p>
	/// Obeserver pattern is used to communicate with presentation layer.
	/// 	 
	/// </p>
	/// </summary>
	[ConfigTypeName("_VirtualSpaceManager")]
	internal sealed class VirtualSpaceManager : IVirtualSpaceService, IVirtualSpaceEvents, IDisposable, IInitializable, IMethodReplayer
	{	
		/// <summary>
		/// Define the virtual space service.
		/// </summary>
		private const string SE_REMOTING_SERVICE = "SEEngineService";

		/// <summary>
		/// The invokation stack.
		/// </summary>
		private readonly List<Guid> m_is_invoking = new List<Guid>();

		/// <summary>
		/// Empty group list used for periodic synchronization requests.
		/// </summary>
		private readonly ArrayList emptyList = new ArrayList(0);

		/// <summary>
		/// Definition of the virtual space remoting proxy.
		/// </summary>
		private IVirtualSpaceRemotingMethods m_vsrp = null;

		/// <summary>
		/// Definition of the interaction between the virtual space with the message processor and the network.
		/// </summary>
		private MessageInteract m_mpi = null;

		/// <summary>
		/// Definition of the object service.
		/// </summary>
		private IObjectService m_os = null;

		/// <summary>
		/// Definition of the redo log service.
		/// </summary>
		private IRedoLogService m_rls = null;

		/// <summary>
		/// Definition of the synchronization manager.
		/// </summary>
		private SynchroManager m_sm = null;

		/// <summary>
		/// Definition of the file transfert service.
		/// </summary>
		private IFileTransferService m_fts = null;

		/// <summary>
		/// Definition of the interaction between the virtual space with the remoting.
		/// </summary>
		private NetworkChannel _Channel;

		/// <summary>
		/// Occures when a fragment of the file has been received.
		/// </summary>
		public event FileTransfertVariationHandler FileFragmentReceived;

		/// <summary>
		/// Called when the computer power is changed.
		/// </summary>
		private event PowerChangedHandler m_power_changed;

		/// <summary>
		/// Called when the session is ending.
		/// </summary>
		private event SessionEndingHandler m_session_ending;

		/// <summary>
		/// Called when the peer has invoked a method.
		/// </summary>
		private event MethodInvokedHandler m_method_invoked;

		/// <summary>
		/// Called when the peer has replayed a method.
		/// </summary>
		private event MethodReplayedHandler m_method_replayed;

		/// <summary>
		/// Called when the peer has a acknowledge of a group synchronisation request.
		/// </summary>
		private event SyncRequestAcknowledgedHandler m_sync_request_acknowledged;

		/// <summary>
		/// Called when the peer is asked for a synchronization.
		/// </summary>
		private event SynchronizationAskedHandler m_synchronization_asked;

		/// <summary>
		/// Called when the peer is sending a invocation acknowledge.
		/// </summary>
		private event MethodInvocationAcknowledgeSentHandler m_method_invocation_acknowledge_sent;

		/// <summary>
		/// Called when the peer has invoked a method.
		/// </summary>
		private event MethodInvocationAcknowledgedHandler m_method_invocation_acknowledged;

		/// <summary>
		/// Called when the peer has started a synchronization.
		/// </summary>
		private event SynchronizationStartedHandler m_synchronization_started;

		/// <summary>
		/// Called when the peer has ended a synchronization.
		/// </summary>
		private event SynchronizationEndedHandler m_synchronization_ended;

		/// <summary>
		/// Called when the peer has started a synchronization for the given group identifier.
		/// </summary>
		private event SynchronizationForGroupHandler m_synchronization_for_group;

		/// <summary>
		/// Launched when a group has been found.
		/// </summary>
		public event EventHandler<SearchResultEventArgs> GroupsFound
		{
			// Subscriptions are forwarded to the SynchroManager, so they only take effect after
			// Init has created it; before that the handler is not stored anywhere and only a trace
			// line is written.
			add
			{
				if(m_sm != null)
					m_sm.GroupsFound += value;
				else
					System.Diagnostics.Trace.WriteLine("!> vsm_not_fully_init");
			}
			// Removal has the same dependency on Init as add.
			remove
			{
				if(m_sm != null)
					m_sm.GroupsFound -= value;
				else
					System.Diagnostics.Trace.WriteLine("!> vsm_not_fully_init");
			}
		}

		/// <summary>
		/// Launched when a peer has been found.
		/// </summary>
		public event EventHandler<SearchResultEventArgs> PeersFound
		{
			// Same forwarding as GroupsFound; a handler added before Init is lost rather than
			// queued.
			add
			{
				if(m_sm != null)
					m_sm.PeersFound += value;
				else
					System.Diagnostics.Trace.WriteLine("!> vsm_not_fully_init");
			}
			remove
			{
				if(m_sm != null)
					m_sm.PeersFound -= value;
				else
					System.Diagnostics.Trace.WriteLine("!> vsm_not_fully_init");
			}
		}

		/// <summary>
		/// Launched when a deleted group has been found.
		/// </summary>
		public event EventHandler<GroupDeletedEventArgs> GroupDeletedNotified
		{
			// Same forwarding as GroupsFound, to the SynchroManager's GroupsDeletedNotified event.
			add
			{
				if(m_sm != null)
					m_sm.GroupsDeletedNotified += value;
				else
					System.Diagnostics.Trace.WriteLine("!> vsm_not_fully_init");
			}
			remove
			{
				if(m_sm != null)
					m_sm.GroupsDeletedNotified -= value;
				else
					System.Diagnostics.Trace.WriteLine("!> vsm_not_fully_init");
			}
		}

		/// <summary>
		/// Event called to get the TransferInfo infos.
		/// </summary>
		private event EventHandler<TransferInfo> m_transfertInfoRequired;
		/// <summary>
		/// Handlers are kept in a local field rather than on the SynchroManager, so they can be
		/// added before Init; sm_TransfertInfoRequired relays the SynchroManager's
		/// TransferInfoRequired event to them.
		/// </summary>
		public event EventHandler<TransferInfo> TransfertInfoRequired
		{
			add
			{
				m_transfertInfoRequired += value;
			}
			remove
			{
				m_transfertInfoRequired -= value;
			}
		}

		/// <summary>
		/// Event called to get the full TransfertContent infos.
		/// </summary>
		private event EventHandler<TransferContent> m_transfertContentRequired;
		/// <summary>
		/// Kept locally like TransfertInfoRequired and fed by m_sm_TransferContentRequired once
		/// Init has hooked the SynchroManager.
		/// </summary>
		public event EventHandler<TransferContent> TransfertContentRequired
		{
			add
			{
				m_transfertContentRequired += value;
			}
			remove
			{
				m_transfertContentRequired -= value;
			}
		}

		/// <summary>
		/// Guard used by most public operations: asserts that Init has set the file transfer
		/// service, remoting proxy and redo log service. The MessageInteract, object service and
		/// SynchroManager are not part of this check.
		/// </summary>
		public void AssertState()
		{
			Assert.State(m_fts, "m_fts");
			Assert.State(m_vsrp, "m_vsrp");
			Assert.State(m_rls, "m_rls");
		}

		/// <summary>
		/// Constructor to create a VirtualSpaceManager object.
		/// </summary>
		public VirtualSpaceManager()
		: this(false)
		{
			// do nothing
		}

		/// <summary>
		/// Creates the network channel up front, so Port and GetIInitializableList work before
		/// Init; trialMode goes straight to the NetworkChannel. Init later replaces _Channel with
		/// MRemotingManagement.Channel.
		/// </summary>
		public VirtualSpaceManager(bool trialMode)
		{
			_Channel = new NetworkChannel(trialMode);
		}

		/// <summary>
		/// Does nothing; networking is started separately through StartNetworking.
		/// </summary>
		public void Start()
		{
		}

		/// <summary>
		/// Start the networking service.
		/// </summary>
		public void StartNetworking()
		{
			// Failures are traced and swallowed, so callers get no signal that networking did not
			// start.
			try
			{
				// The SynchroManager is started here only when the peer already has an identity;
				// otherwise PeerMonitor_MonitoringStateChanged starts it once this peer becomes
				// monitored. The channel is started in both cases.
				if(Data.PeerId != Guid.Empty)
					m_sm.Start();
				_Channel.Start();
			}
			catch(Exception e)
			{
				Trace.WriteLine(" !> VSM StpNet: " + e);
			}
		}

		/// <summary>
		/// Stops the networking service.
		/// </summary>
		public void StopNetworking()
		{
			try
			{
				// The SynchroManager is stopped before the channel; both calls share one try, so
				// if the first throws, the channel stop is skipped.
				m_sm.Stop();
				_Channel.Stop();
			}
			catch(Exception e)
			{
				Trace.WriteLine(" !> VSM StpNet: " + e);
			}
		}

		/// <summary>
		/// Release all resources.
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Stops the SynchroManager, then disposes the file transfer service if Init
				// created it; exceptions are traced and not rethrown.
				m_sm.Stop();
				if(m_fts != null)
					m_fts.Dispose();
			}
			catch(Exception e)
			{
				Trace.WriteLine(" !> VSM Dispose: " + e);
			}
		}

		/// <summary>
		/// Register the concrete type Sit for the virtual space interface IVirtualSpace.
		/// </summary>
		public void RegisterTypeVirtualSpace(Type t)
		{
			// Requires Init to have run, because the object service is only obtained there; the
			// type is registered with it as an interceptor.
			Assert.Argument(t, "t");
			Assert.IsValid(m_os, "object_service");
			m_os.RegisterInterceptor(t);
		}

		public void VolatileInvoke(Guid mid, Guid gid, Guid fpid, Guid tpid, Type t, Guid oid, int midx, object[] args, bool force)
		{
			// GetRedoLog only builds an entry in memory, with this peer as sender; it does not
			// write to the redo log service. fpid is passed separately to the SynchroManager as
			// the replay source.
			m_sm.VolatileReplay(GetRedoLog(mid, gid, Data.PeerId, tpid, t, oid, midx, args), fpid, force);
		}

		public Guid InvokeMethod(Guid mid, Guid gid, Guid fid, Guid tid, Type t, Guid key, int method, params object[] args)
		{
			// Both mappings must resolve: the type gives the EntityMapping and the index gives the
			// MethodMapping, whose TypeId and MethodIndex are what the proxy and the log receive.
			Assert.Argument(args, "args");
			AssertState();
			EntityMapping em = null;
			Assert.IsValid(em = m_os.FindEntityMapping(t));
			MethodMapping mm = null;
			Assert.IsValid(mm = em.FindMethodByIndex(method));
			// A caller-supplied id is kept, so the returned id equals mid unless mid was empty.
			if(mid == Guid.Empty)
				mid = Guid.NewGuid();
			MessageHeader mh = new MessageHeader(mid, (byte)EventMessageType.Invocation, fid, gid, tid, ~CausalEventType.None);
			// BeginThreadAffinity tells the host that this code depends on the physical thread,
			// which matches the per-thread header set inside; the finally block resets the header
			// before releasing affinity.
			Thread.BeginThreadAffinity();
			try
			{
				// The header is set before the proxy call, so code running on this thread during
				// that call can read the group, sender, target and time of this message.
				ThreadMessageHeader.SetHeader(mid, gid, fid, tid, TimeManager.Now);
				m_vsrp.InvokeMethod(mh, em.TypeId, key, mm.MethodIndex, args);
			}
			finally
			{
				ThreadMessageHeader.ResetHeader();
				Thread.EndThreadAffinity();
			}
			Console.WriteLine("VSM:log?[{0}] >\tlog >\tlog > {1}.{2} - Message [{3}] ", mm.Log, mm.Name, mm.Field, mid);
			// Logging happens only after the send and only for methods whose mapping has Log set.
			// The last argument, which PostProcessInvoke derives from ConditionalAck >= 0, is
			// always false on this path.
			if(mm.Log)
				m_rls.LogMethodInvocation(mid, gid, fid, tid, TimeManager.Now, em.TypeId, key, mm, args, false);
			return mid;
		}

		/// <summary>
		/// Returns if the invokation is a local invocation.
		/// </summary>
		public bool IsLocalCall
		{
			get
			{
				// Reads the flag from the current thread's header, so it only has meaning during
				// an invocation on that thread; InternalMethodInvoke sets it to false for the
				// duration of a remote call and restores it afterwards.
				return ThreadMessageHeader.GetHeader().LocalCall;
			}
		}

		/// <summary>
		/// Returns if the invokation is a remote invokation.
		/// </summary>
		public bool IsRemoteCall
		{
			get
			{
				return !IsLocalCall;
			}
		}

		/// <summary>
		/// Return redo log service.
		/// </summary>
		public IRedoLogService RedoLogService
		{
			get
			{
				return m_rls;
			}
		}

		public int Port
		{
			get
			{
				// Forwards to the channel's multicast group port; after Init this is the channel
				// taken from MRemotingManagement.
				return _Channel.MulticastGroupPort;
			}
			set
			{
				_Channel.MulticastGroupPort = value;
			}
		}

		public void RemoveAllQueuedMessages(Guid gid, Guid pid)
		{
			Console.WriteLine("VirtualSpaceManager.RemoveAllQueuedMessages");
		}

		public void ClearMessagesCache()
		{
			// Delegates to MessageInteract; AskForSynchronizationGroupFor calls this before it
			// forces a group sync.
			m_mpi.ClearCache();
		}

		/// <summary>
		/// Indicates that the synchronization is starting.
		/// </summary>
		/// <returns>False if a synchronization is already running.</returns>
		private bool SynchronizationStart()
		{
			// The check and the set happen under one lock, so when two callers race, only one gets
			// true. The started event is raised outside the lock, so handlers do not run while it
			// is held.
			lock(this)
			{
				if(Data.InSync)
					return false;
				Data.InSync = true;
			}
			SynchronizationStartedInvoke(TimeManager.Now);
			return true;
		}

		/// <summary>
		/// Indicates that the synchronization is ended.
		/// </summary>
		private void SynchronizationEnd()
		{
			lock(this)
			{
				// Cleared under the same lock that SynchronizationStart uses; the ended event is
				// raised after the lock is released.
				Data.InSync = false;
			}
			SynchronizationEndedInvoke(TimeManager.Now);
		}

		/// <summary>
		/// Ask an immediate synchronization of all groups.
		/// </summary>
		public bool AskForSynchronization()
		{
			AssertState();
			try
			{
				// A peer without an identity, or one whose InSync flag is already set, reports
				// false.
				if(Data.PeerId == Guid.Empty || !SynchronizationStart())
					return false;
				List<Guid> lst = new List<Guid>();
				// Only groups for which the crypto manager returns a group object are requested;
				// the Groups collection stays locked while it is scanned.
				lock(Data.Groups)
				{
					foreach(Guid gid in Data.Groups)
					{
						if(AbstractCryptoManager.GetManager().GetGroup(gid) != null)
						{
							lst.Add(gid);
						}
					}
				}
				// The network request is skipped when the channel is missing or not connected, but
				// the SynchroManager is still forced to synchronize.
				if(_Channel != null && _Channel.IsConnected)
					AskForSynchronizationAll(Data.PeerId, lst);
				m_sm.ForceSynchronization(Guid.Empty);
			}
			finally
			{
				SynchronizationEnd();
			}
			return true;
		}

		/// <summary>
		/// Called to ask the acknowledging of a method received.
		/// </summary>
		/// <param name="mid">Identifier of the message where the method is.</param>
		/// <param name="gid">Identifier of the group where the message is sent.</param>
		/// <param name="pid">Identifier of the peer which sends the message.</param>
		/// <param name="acid">Identifier of the peer which acknowledge the method.</param>
		/// <param name="dt">The global date of the acknowledge.</param>
		public void AcknowledgeMethodInvocation(Guid mid, Guid gid, Guid pid, Guid acid, DateTime dt)
		{
			AssertState();
			// When neither group nor peer is given, the ids are recovered from the sent-method
			// entry in the redo log: its Group, its From as the acknowledging peer and its To as
			// the peer being acknowledged.
			if(gid == Guid.Empty && pid == Guid.Empty)
			{
				RedoLogEntry re = m_rls.GetMethodSend(mid);
				Console.Out.WriteLine(" >\t>\t> AcknowledgeMethodInvocation > Use RLE !!!");
				gid = re.Group;
				acid = re.From;
				pid = re.To;
			}
			// The ack is recorded in the redo log and passed to the SynchroManager before any
			// network send, so both steps happen even when nothing is sent below.
			m_rls.AcknowledgeMethodInvocation(mid, pid, dt);
			Console.Out.WriteLine("[{2}]> Send Ack to Peer '{0}', Group '{1}',", pid, gid, mid);
			m_sm.AcknowledgeMethodInvocation(mid, gid, pid);
			// Peers that PeerMonitor reports as WAN-only get no remoting message here.
			if(!PeerMonitor.IsOnWANOnly(gid, pid))
			{
				// Without a group, the header targets the peer directly; with a group, it is
				// addressed to the group with an empty target peer.
				if(gid == Guid.Empty)
				{
					ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, acid, pid);
				}
				else
				{
					ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, acid, Guid.Empty);
				}
				m_vsrp.AcknowledgeMethodInvocation(mid, gid, pid, acid, dt);
			}
		}

		public void AcknowledgeMethodsInvocation(IList ml, Guid gid, Guid pid, Guid acid, DateTime dt)
		{
			// A null or empty list returns before the state assertion. The header always targets
			// pid directly, unlike the single-method variant, which addresses the group when one
			// is given.
			if(ml == null || ml.Count == 0)
				return;
			AssertState();
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, acid, pid);
			m_vsrp.AcknowledgeMethodsInvocation(ml, gid, pid, acid, dt);
		}

		public void AskForSynchronizationGroupFor(Guid gid, Guid pid, List<Guid> ids)
		{
			// Groups the crypto manager does not know are ignored without notice. The message
			// cache is cleared before the SynchroManager is forced to synchronize the listed ids.
			if(AbstractCryptoManager.GetManager().GetGroup(gid) == null)
				return;
			AssertState();
			ClearMessagesCache();
			m_sm.ForceSynchronizationFor(gid, ids);
		}

		public void AskForSynchronizationGroup(Guid gid, Guid pid)
		{
			// Local synchronization for the group is forced first; then the group is asked over
			// remoting, with this peer as requester and Data.MaxMessageSyncReply passed along.
			if(AbstractCryptoManager.GetManager().GetGroup(gid) == null)
				return;
			AssertState();
			m_sm.ForceSynchronization(gid);
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, pid, Guid.Empty);
			m_vsrp.AskForSynchronizationGroup(gid, pid, Data.PeerId, Data.MaxMessageSyncReply);
		}

		public void AskForSynchronizationPeer(Guid gid, Guid pid)
		{
			AssertState();
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, pid, Guid.Empty);
			m_vsrp.AskForSynchronizationPeer(gid, pid, Data.PeerId, Data.MaxMessageSyncReply);
		}

		/// <summary>
		/// Same pattern as AskForSynchronizationPeer, but without a group: the header group is
		/// Guid.Empty.
		/// </summary>
		public void AskForSynchronizationAllPeer(Guid pid)
		{
			AssertState();
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), Guid.Empty, pid, Guid.Empty);
			m_vsrp.AskForSynchronizationAllPeers(pid, Data.PeerId, Data.MaxMessageSyncReply);
		}

		public void AskForSynchronizationAll(Guid pid, IList grps)
		{
			AssertState();
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), Guid.Empty, pid, Guid.Empty);
			m_vsrp.AskForSynchronizationAll(pid, grps, Data.PeerId, Data.MaxMessageSyncReply);
			// Besides the single remoting request covering grps, every WAN-only peer is also asked
			// through the SynchroManager.
			List<Guid> peers = PeerMonitor.GetOnWANOnlyPeers();
			foreach(Guid p in peers)
				m_sm.AskForSynchronization(p);
			// With pid equal to Data.PeerId, as from AskForSynchronization and
			// PeerMonitor_ActivityTicks, SynchronizationAskedInvoke does not call SynchronizePeer
			// and only notifies subscribers.
			SynchronizationAskedInvoke(null, pid, Guid.Empty, null);
		}

		public void SyncRequestAcknowledge(Guid gid, Guid pid, IList ml)
		{
			// ml must not be null. The header goes from this peer to pid with no group, even
			// though gid travels in the payload.
			Assert.Argument(ml, "ml");
			AssertState();
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), Guid.Empty, Data.PeerId, pid);
			m_vsrp.SyncRequestAcknowledge(gid, pid, ml);
		}

		public void AskReplayMethod(Guid mid, Guid pid, Guid tid)
		{
			AssertState();
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), Guid.Empty, Data.PeerId, pid);
			Console.Out.WriteLine("\n\t [{0}] ???????????????>  Ask for replay method to {1}\n", mid, pid);
			// The single id is wrapped in an ArrayList, so both replay requests go through
			// AskReplayMessages.
			m_vsrp.AskReplayMessages(new ArrayList(new Guid[] { mid }), tid);
		}

		public void AskReplayMethods(IList ml, Guid pid, Guid tid)
		{
			Assert.Argument(ml, "mids");
			AssertState();
			Console.Out.WriteLine("\n\t\t\t ???????????????>  Ask for replay {0} methods to {1}\n", ml.Count, pid);
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), Guid.Empty, Data.PeerId, pid);
			m_vsrp.AskReplayMessages(ml, tid);
		}

		public void ReplayMethodsInvocation(Guid pid, IList rles)
		{
			// Empty lists return before AssertState. The header carries TimeManager.Now as the
			// local time for the whole batch.
			if(rles == null || rles.Count == 0)
				return;
			AssertState();
			ThreadMessageHeader.SetHeader(Guid.NewGuid(), Guid.Empty, Data.PeerId, pid, TimeManager.Now);
			m_vsrp.InvokeMethodsReplay(rles);
		}

		/// <summary>
		/// This method is called when the upper layer is still waiting for a file transfer.
		/// </summary>
		public void AskForWaitingFile(Guid gid, Guid pid, Guid mid, Guid fid, int[] frgs)
		{
			// Registered in Init as the file transfer service's FileTransferWaiting handler;
			// exceptions are traced rather than thrown back into that service.
			try
			{
				Console.Out.WriteLine("\t [{0}] AskForWaitingFile {1}\ngid: {2}\npid: {3}\nFragment: {4}", mid, fid, gid, pid, frgs == null ? -1 : frgs.Length);
				AskForFile(gid, pid, mid, fid, frgs);
			}
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("Error in AskForWaitingFile: \n{0}\n", e));
			}
		}

		public void AskForFile(Guid gid, Guid pid, Guid mid, Guid fid, int[] frgs)
		{
			AssertState();
			// Three outcomes. An ongoing receive for mid means nothing is asked. Content already
			// in the database marks the message and cancels its transfer registration. Otherwise
			// the message is allowed and the file, or the listed fragments, is requested from pid
			// with this peer as requester.
			if(m_fts.IsReceivingFile(mid))
			{
				Console.Out.WriteLine("\t>\t>\t>\t> Don't Ask content: File transfer is receiving !!");
			}
			else if(DbManager.ExistsContent(null, fid))
			{
				m_mpi.MarkMessage(mid);
				Console.Out.WriteLine("\t>\t>\t>[{0}]\t> Don't Ask content:  Content '{1}' already stored !!", mid, fid);
				// Added to fix the bug of infinite asking.				
				m_fts.CancelRegistration(mid);
			}
			else
			{
				Console.Out.WriteLine("\n\t>\t> Allow Message [{0}] for file [{1}] !!", mid, fid);
				m_mpi.AllowMessage(mid);
				ThreadMessageHeader.SetHeader(Guid.NewGuid(), gid, Data.PeerId, pid);
				m_vsrp.AskForFile(gid, pid, mid, fid, Data.PeerId, frgs);
			}
		}

		public void SendData(Guid mid, Guid gid, Guid pid, Guid fid, Guid frmpid, int[] frgs)
		{
			AssertState();
			bool is_sending = m_fts.IsSendingFile(mid);
			bool is_recieving = m_fts.IsReceivingFile(mid);
			// A peer that is already sending or receiving this message does not start another
			// send.
			if(is_sending || is_recieving)
			{
				Console.Out.WriteLine("\n -> -> -> -> -> \nI am {1} message[{0}]\n <- <- <- <- <-\n", mid, is_sending ? "sending" : "receiveing");
			}
			else
			{
				// If the message is marked, AllowMessage is called on it first. After a random 200
				// to 2000 ms pause the mark is checked again, and a message marked at that point
				// is treated as being sent by another peer, so this peer sends nothing.
				if(m_mpi.IsMessageMarked(mid))
					m_mpi.AllowMessage(mid);
				Random r = new Random();
				Thread.Sleep(r.Next(200, 2000));
				if(m_mpi.IsMessageMarked(mid))
				{
					Console.Out.WriteLine(" **** An another peer is sending message [{0}] for data '{1}' ", mid, fid);
				}
				else
				{
					Stream st = null;
					// A null fragment list reads the whole content, and a non-empty array also
					// reads it and passes the indexes to SendFile as a list. An empty array, or
					// content missing from the database, leaves st null, so nothing is sent.
					if(frgs == null || frgs.Length > 0)
						st = DbManager.GetContentById(null, fid);
					if(st != null)
					{
						Console.Out.WriteLine("->\t->\t->\t \n[{0}]  VSM Send File '{1}'\ngid: {2}\npid: {3}  | frgs: {4}->\t->\t->\t ", mid, fid, gid, pid, frgs == null ? "-" : "" + frgs.Length);
						m_fts.SendFile(mid, fid, gid, Guid.Empty, st, frgs == null ? null : new List<int>(frgs));
					}
				}
			}
		}

		public bool DownloadData(IFileTransferCallback cb, Guid fpid)
		{
			// Returns false for a null callback or for content that is already downloading. A zero
			// expected size completes at once with an empty stream, which is disposed after the
			// callback returns and involves no network traffic. Any other size starts a
			// SynchroManager download from fpid.
			if(cb == null)
				return false;
			if(m_sm.IsDownloading(cb.ContentId))
			{
				Console.Out.WriteLine(" > Content {0} is downloading => do nothing", cb.ContentId);
				return false;
			}
			else if(cb.ExpectedSize == 0)
			{
				using(MemoryStream ms = new MemoryStream(0))
				{
					cb.FileTransferCompleted(cb.MessageId, ms);
				}
				return true;
			}
			else
			{
				Console.Out.WriteLine(" > Prepare Download from P2P - size=" + cb.ExpectedSize);
				m_sm.DownloadFile(cb, fpid);
				return true;
			}
		}

		public bool ReleaseData(Guid id)
		{
			// Guid.Empty does nothing and still reports true. A registered file transfer is
			// cancelled; otherwise the id goes to the SynchroManager's CancelDownload. In both
			// cases AllowMessage is called on the id.
			if(id == Guid.Empty)
				return true;
			if(m_fts.IsFileRegistered(id) != Guid.Empty)
			{
				m_fts.CancelRegistration(id);
			}
			else
			{
				m_sm.CancelDownload(id);
			}
			m_mpi.AllowMessage(id);
			return true;
		}

		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			// Maps the Win32 power mode to PowerEventMode; any mode not listed keeps StatusChange.
			// The battery status is read even when nobody has subscribed.
			PowerEventMode power_event_mode = PowerEventMode.StatusChange;
			switch(e.Mode)
			{
				case PowerModes.Resume:
					power_event_mode = PowerEventMode.Resume;
					break;
				case PowerModes.StatusChange:
					power_event_mode = PowerEventMode.StatusChange;
					break;
				case PowerModes.Suspend:
					power_event_mode = PowerEventMode.Suspend;
					break;
			}
			SystemPowerStatus sps = BatteryChecker.GetSystemPowerStatus();
			if(m_power_changed != null)
				m_power_changed(power_event_mode, sps);
		}

		private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
		{
			// Reasons not listed keep SystemShutdown. The subscriber's return value becomes
			// e.Cancel, so a handler returning true requests that the session end be cancelled;
			// with several subscribers, only the last one's return value counts.
			SessionEndReason session_end_reason = SessionEndReason.SystemShutdown;
			switch(e.Reason)
			{
				case SessionEndReasons.Logoff:
					session_end_reason = SessionEndReason.Logoff;
					break;
				case SessionEndReasons.SystemShutdown:
					session_end_reason = SessionEndReason.SystemShutdown;
					break;
			}
			if(m_session_ending != null)
				e.Cancel = m_session_ending(session_end_reason);
		}

		#region IVirtualSpaceEvents Members

		/// <summary>
		/// These accessors only change private fields, so unlike GroupsFound they work before Init.
		/// </summary>
		public event MethodReplayedHandler MethodReplayed
		{
			add
			{
				m_method_replayed += value;
			}
			remove
			{
				m_method_replayed -= value;
			}
		}

		public event SyncRequestAcknowledgedHandler SyncRequestAcknowledged
		{
			add
			{
				m_sync_request_acknowledged += value;
			}
			remove
			{
				m_sync_request_acknowledged -= value;
			}
		}

		public event SynchronizationAskedHandler SynchronizationAsked
		{
			add
			{
				m_synchronization_asked += value;
			}
			remove
			{
				m_synchronization_asked -= value;
			}
		}

		public event SynchronizationStartedHandler SynchronizationStarted
		{
			add
			{
				m_synchronization_started += value;
			}
			remove
			{
				m_synchronization_started -= value;
			}
		}

		public event SynchronizationEndedHandler SynchronizationEnded
		{
			add
			{
				m_synchronization_ended += value;
			}
			remove
			{
				m_synchronization_ended -= value;
			}
		}

		public event SynchronizationForGroupHandler SynchronizationForGroup
		{
			add
			{
				m_synchronization_for_group += value;
			}
			remove
			{
				m_synchronization_for_group -= value;
			}
		}

		public event MethodInvokedHandler MethodInvoked
		{
			add
			{
				m_method_invoked += value;
			}
			remove
			{
				m_method_invoked -= value;
			}
		}

		public event MethodInvocationAcknowledgedHandler MethodInvocationAcknowledged
		{
			add
			{
				m_method_invocation_acknowledged += value;
			}
			remove
			{
				m_method_invocation_acknowledged -= value;
			}
		}

		/// <summary>
		/// Second spelling that adds to the same m_synchronization_started list as
		/// SynchronizationStarted, so a handler added through both is called twice.
		/// </summary>
		public event SynchronizationStartedHandler SynchronisationStarted
		{
			add
			{
				m_synchronization_started += value;
			}
			remove
			{
				m_synchronization_started -= value;
			}
		}

		public event PowerChangedHandler PowerChanged
		{
			add
			{
				m_power_changed += value;
			}
			remove
			{
				m_power_changed -= value;
			}
		}

		public event SessionEndingHandler SessionEnding
		{
			add
			{
				m_session_ending += value;
			}
			remove
			{
				m_session_ending -= value;
			}
		}

		#endregion

		public void MethodInvokedInvoke(Exception e, Guid mid, Type t, object key, string method_name, object[] args)
		{
			// Remove invoke id because invocation is over
			lock(m_is_invoking)
			{
				// Removing mid from m_is_invoking lets Invoke accept the same message id again;
				// this happens whether or not anyone subscribed.
				m_is_invoking.Remove(mid);
			}

			// Invoke the subscribed object's MethodInvoked method
			if(m_method_invoked != null)
			{
				DateTime local, mbone;
				// Dates come from the current thread's header, so this must run on the invoking
				// thread before the header is reset, as InternalMethodInvoke does.
				GetDates(out local, out mbone);
				m_method_invoked(e, local, mbone, key, t, method_name, args);
			}
		}

		public void MethodReplayedInvoke(Exception e, Guid mid, Type t, object key, string method_name, object[] args)
		{
			// Remove invoke id because invocation is over
			lock(m_is_invoking)
			{
				// Releases the message id in the same way as MethodInvokedInvoke, for the replay
				// path.
				m_is_invoking.Remove(mid);
			}

			// Invoke the subscribed object's MethodReplayed method
			if(m_method_replayed != null)
			{
				DateTime local, mbone;
				GetDates(out local, out mbone);
				m_method_replayed(e, local, mbone, key, t, method_name, args);
			}
		}

		public void SynchronizationAskedInvoke(Exception e, Guid pid, Guid gid, IList ml)
		{
			// Returns early before Init has created the SynchroManager, so no subscriber is
			// notified then. A request from another peer without an error makes the SynchroManager
			// synchronize with that peer; requests naming this peer, or carrying an error, only
			// notify subscribers.
			if(m_sm == null)
				return;
			// An another peer ask for synchronisation
			if(e == null && pid != Data.PeerId)
			{
				m_sm.SynchronizePeer(pid);
			}

			// Invoke the subscribed object's SynchronizationAsked method
			if(m_synchronization_asked != null)
			{
				DateTime local, mbone;
				GetDates(out local, out mbone);
				m_synchronization_asked(e, local, mbone, pid, gid, ml);
			}
		}

		#region IInitializable Members

		public void InitService()
		{
			// Registers VirtualSpaceServerSide as a singleton skeleton under SE_REMOTING_SERVICE;
			// Init registers VirtualSpaceRemotingProxy as the stub under the same name.
			MRemotingManagement.RegisterSkeleton(SE_REMOTING_SERVICE, typeof(VirtualSpaceServerSide), WellKnownObjectMode.Singleton);
		}

		public void Init(string in_path)
		{
			// A non-null object service marks Init as done, so repeated calls return at once.
			if(m_os != null)
				return;
			DirectoryInfo root = new DirectoryInfo(in_path);
			// in_path must name an existing directory; it becomes the root given to the file
			// transfer service.
			if(!root.Exists)
				throw new ArgumentException(LocalizedString.Get("invalid_argument"), "in_path");
			m_os = ObjectServiceSingleton.Get();
			m_rls = RedoLogServiceSingleton.Get();
			// The MessageInteract is built around the redo log service and registered back with it
			// before the channel and remoting are initialised with it.
			Assert.Create(m_mpi = new MessageInteract(m_rls));
			m_rls.RegisterMessageProcessorInteract(m_mpi);
			// Order matters. The channel is initialised, remoting is started on it and the stub
			// registered; only then is the proxy fetched and _Channel replaced by the remoting
			// manager's channel, which the file transfer service receives.
			_Channel.Init();
			MRemotingManagement.Init(m_mpi, _Channel);
			MRemotingManagement.ServerStart();
			MRemotingManagement.RegisterStub(SE_REMOTING_SERVICE, typeof(VirtualSpaceRemotingProxy));
			_Channel = MRemotingManagement.Channel;
			Assert.Create(m_vsrp = VirtualSpaceRemotingProxySingleton.Get());
			Assert.IsValid(m_fts = FileTransferServiceSingleton.Init(_Channel, root));
			// Waiting transfers ask for the file again, written fragments are raised again as
			// FileFragmentReceived, and failed transfers fall back to a SynchroManager download.
			m_fts.FileTransferWaiting += new FileTransferStillWaitingHandler(AskForWaitingFile);
			m_fts.FileFragmentWritten += new FileTransfertVariationHandler(m_FileFragmentWritten);
			m_fts.FileTransferFailed += new TransferFailedHandler(m_fts_FileTransferFailed);
			// The redo log service is passed as ISynchroService, so null is passed if it does not
			// implement that interface; this instance is registered as the SynchroManager's method
			// replayer.
			m_sm = new SynchroManager(m_mpi, m_rls as ISynchroService, DbManager.ContentSavePath);
			m_sm.RegisterMethodReplayer(this);
			m_sm.TransferInfoRequired += new EventHandler<TransferInfo>(sm_TransfertInfoRequired);
			m_sm.TransferContentRequired += new EventHandler<TransferContent>(m_sm_TransferContentRequired);
			m_sm.FileFragmentWritten += new FileTransfertVariationHandler(m_FileFragmentWritten);
			// PeerMonitor events drive periodic sync-all requests, the SynchroManager's start and
			// peer registration, and connectivity tests.
			PeerMonitor.ActivityTicks += new EventHandler(PeerMonitor_ActivityTicks);
			PeerMonitor.PeerMonitoringStateChanged += new EventHandler<MonitorStateEventArgs>(PeerMonitor_MonitoringStateChanged);
			PeerMonitor.RefreshConnectionState += new EventHandler(PeerMonitor_RefreshConnectionState);
			// SystemEvents handlers relay power and session changes to PowerChanged and
			// SessionEnding subscribers.
			SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
			SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
		}

		void m_sm_TransferContentRequired(object sender, TransferContent e)
		{
			if(m_transfertContentRequired != null)
				m_transfertContentRequired(sender, e);
		}

		void sm_TransfertInfoRequired(object sender, TransferInfo e)
		{
			if(m_transfertInfoRequired != null)
				m_transfertInfoRequired(sender, e);
		}

		void m_fts_FileTransferFailed(Guid mid, IFileTransferCallback cb)
		{
			// A failed transfer is retried as a SynchroManager download with Guid.Empty as source
			// peer, unless that content is already downloading.
			if(!m_sm.IsDownloading(cb.ContentId))
				m_sm.DownloadFile(cb, Guid.Empty);
		}

		void m_FileFragmentWritten(Guid documentId, Guid releaseId, int pct)
		{
			if(FileFragmentReceived != null)
				FileFragmentReceived(documentId, releaseId, pct);
		}

		void PeerMonitor_RefreshConnectionState(object sender, EventArgs e)
		{
			if(m_sm != null)
				m_sm.TestConnectivity();
		}

		void PeerMonitor_MonitoringStateChanged(object sender, MonitorStateEventArgs e)
		{
			try
			{
				// When this peer itself becomes monitored, the SynchroManager is initialised and
				// started. Another peer that becomes monitored is registered for sync, and a peer
				// that stops being monitored is unregistered. Errors are traced only in debug
				// mode.
				if(e.IsMonitored)
				{
					if(e.Id == Data.PeerId)
					{
						m_sm.Init();
						m_sm.Start();
					}
					else
					{
						m_sm.RegisterPeerForSync(e.Id);
					}
				}
				else
					m_sm.UnRegisterPeerForSync(e.Id);
			}
			catch(Exception exc)
			{
				Trace.WriteLineIf(Data.DebugMode, String.Format("pmsc: {0}", exc));
			}
		}

		void PeerMonitor_ActivityTicks(object sender, EventArgs e)
		{
			try
			{
				// Each activity tick sends a sync-all request with the shared empty group list
				// once the peer has an identity. Because the request names this peer, no
				// SynchronizePeer call results.
				if(Data.PeerId != Guid.Empty)
				{
					AskForSynchronizationAll(Data.PeerId, emptyList);
				}
			}
			catch(Exception exc)
			{
				Trace.WriteLineIf(Data.DebugMode, String.Format("pmat: {0}", exc));
			}
		}
		#endregion

		public void ActivateTrialMode()
		{
			// Sets Disconnected on the current channel, which after Init is the remoting manager's
			// channel.
			_Channel.Disconnected = true;
		}

		public void MethodInvocationAcknowledgedInvoke(Exception e, Guid mid, Guid gid, Guid pid, Guid cid, DateTime dt)
		{
			// The SynchroManager is told of the ack before subscribers are notified, even when
			// there are none.
			m_sm.MethodAckReceived(mid, cid);
			if(m_method_invocation_acknowledged != null)
			{
				DateTime local, mbone;
				GetDates(out local, out mbone);
				m_method_invocation_acknowledged(e, local, mbone, mid, gid, pid, cid, dt);
			}
		}

		public void MethodInvocationAcknowledgeSentInvoke(Exception e, Guid mid, Guid pid, Guid cid, DateTime dt)
		{
			if(m_method_invocation_acknowledge_sent != null)
			{
				DateTime local, mbone;
				GetDates(out local, out mbone);
				m_method_invocation_acknowledge_sent(e, local, mbone, mid, pid, cid, dt);
			}
		}

		public void SynchronizationStartedInvoke(DateTime dt)
		{
			if(m_synchronization_started != null)
				m_synchronization_started(dt);
		}

		public void SynchronizationEndedInvoke(DateTime dt)
		{
			if(m_synchronization_ended != null)
				m_synchronization_ended(dt);
		}

		public void SynchronizationForGroupInvoke(DateTime dt, Guid gid)
		{
			if(m_synchronization_for_group != null)
				m_synchronization_for_group(dt, gid);
		}

		public void SyncRequestAcknowledgedInvoke(Exception e, Guid gid, Guid pid, IList ml)
		{
			if(m_sync_request_acknowledged != null)
			{
				DateTime local, mbone;
				GetDates(out local, out mbone);
				m_sync_request_acknowledged(e, local, mbone, gid, pid, ml);
			}
		}

		private static void GetDates(out DateTime local, out DateTime mbone)
		{
			// Both dates are read from the calling thread's header and are not computed here.
			ThreadMessageHeader mh = ThreadMessageHeader.GetHeader();
			local = mh.Local;
			mbone = mh.MBone;
		}

		#region IConfigurationItem Members

		public event EventHandler<PropertyChangeEventArgs> PropertyChanged;

		public string Name
		{
			get
			{
				return "VSS";
			}
		}

		private List<String> propertyKeys;
		public List<String> GetPropertyKeys()
		{
			// Created on first call and not filled in this class, so callers get an empty list
			// that they may add to.
			if(propertyKeys == null)
			{
				propertyKeys = new List<String>();
			}
			return propertyKeys;
		}

		public string GetValue(string key)
		{
			// No key can be read or written: GetValue and SetValue throw NotSupportedException,
			// while IsPersistent returns true for any key.
			throw new NotSupportedException();
		}

		public void SetValue(string key, string value)
		{
			throw new NotSupportedException();
		}

		public bool IsPersistent(string key)
		{
			return true;
		}
		#endregion

		#region Implementation of IInitializableObject
		private List<IInitializable> IInitializableList;
		public void BeginInit()
		{
			//do nothing
		}


		public void EndInit()
		{
			//do nothing
		}

		public List<IInitializable> GetIInitializableList()
		{
			// Built once, on the first call, with the channel current at that moment. A call
			// before Init captures the constructor's channel, which Init replaces in _Channel but
			// not in this list.
			if(IInitializableList == null)
			{
				IInitializableList = new List<IInitializable>();
				IInitializableList.Add(_Channel);
			}
			return IInitializableList;
		}
		#endregion

		public void SearchGroup(Guid sid, String req)
		{
			m_sm.SearchGroup(sid, req);
		}

		public void SearchPeer(Guid sid, String req)
		{
			m_sm.SearchPeer(sid, req);
		}

		public void RefreshPeersConnectionState()
		{
			m_sm.TestConnectivity();
		}

		internal bool InternalMethodInvoke(MessageHeader mh, Guid _tid, Guid _oid, int _m, object[] _args)
		{
			AssertState();
			Thread.BeginThreadAffinity();
			try
			{
				ThreadMessageHeader h = ThreadMessageHeader.GetHeader();
				EntityMapping em;
				MethodMapping mm;
				// The local-call flag and header fields are saved so the inner finally can restore
				// them; LocalCall is set false so that IsLocalCall reports a remote call during
				// the invocation.
				bool local_call = h.LocalCall;
				h.LocalCall = false;
				DateTime local = h.Local;
				Guid grpid = h.Group;
				Guid fpid = h.From;
				Guid tpid = h.To;
				Guid mid = h.Id;
				// If the thread header has no id, or belongs to another message, the remoting
				// header mh wins and the thread header is rewritten from it.
				if(mid == Guid.Empty || mid != mh.MessageID)
				{
					Console.Out.WriteLine("VSM: State Invalide >\n Message Id:{0} | mh.Id : {4}\nMessage Group:{1} | {5}\nMessage From:{2} | {6}\nMessage To:{3} | {7}\n\n Invalid ???????????????\n\n", mid, grpid, fpid, tpid, mh.MessageID, mh.ToGroupID, mh.FromPeerID, mh.ToPeerID);
					mid = mh.MessageID;
					grpid = mh.ToGroupID;
					fpid = mh.FromPeerID;
					tpid = mh.ToPeerID;
					ThreadMessageHeader.SetHeader(mid, grpid, fpid, tpid);
				}
				em = m_os.FindEntityMapping(_tid);
				// An unknown type or method index returns false without invoking, logging or
				// acknowledging.
				if(em == null)
				{
					Debug.WriteLine(" !> IMInvk: Invalid em");
					return false;
				}
				mm = em.FindMethodByIndex(_m);
				if(mm == null)
				{
					Debug.WriteLine(" !> IMInvk: Invalid mm");
					return false;
				}
				try
				{
					try
					{
						// IsReplay false separates this path from ReplayMethodInvoke, which sets
						// it true.
						h.IsReplay = false;
						this.Invoke(h, _oid, em, mm, _args, _tid, _m);
					}
					catch(InvalidMethodScopeException)
					{
						// An out-of-scope invocation is still acknowledged to the sender, but
						// reported as false and neither logged nor announced.
						AcknowledgeMethodInvocation(mid, grpid, fpid, Data.PeerId, TimeManager.Now);
						return false;
					}
					catch(Exception exc)
					{
						// Other failures call AllowMessage on the id, pass the exception to
						// MethodInvoked subscribers (which also releases the id from
						// m_is_invoking) and return false without logging.
						Trace.WriteLineIf(Data.DebugMode, string.Format("!> err_ivcmth [{0}]: {1}", mid, exc));
						m_mpi.AllowMessage(mid);
						MethodInvokedInvoke(exc, mid, em.Class, _oid, mm.Name, _args);
						return false;
					}
				}
				finally
				{
					// Restores the saved header fields, whatever the invocation did to them.
					h.LocalCall = local_call;
					h.Local = local;
					h.Group = grpid;
					h.From = fpid;
					h.To = tpid;
					h.Id = mid;
				}
				// On success the call is logged and possibly acknowledged using the ids of the
				// remoting header, and then subscribers are notified; the outer finally resets the
				// thread header.
				this.PostProcessInvoke(_oid, em, mm, mh.MessageID, mh.ToGroupID, mh.FromPeerID, mh.ToPeerID, local, TimeManager.Now, _args);
				this.MethodInvokedInvoke(null, mid, em.Class, _oid, mm.Name, _args);
			}
			finally
			{
				ThreadMessageHeader.ResetHeader();
				Thread.EndThreadAffinity();
			}
			return true;
		}

		public bool CanAck(IRedoLogEntry re)
		{
			// True only when both mappings resolve and ConditionalAck is negative. The same test
			// decides the automatic acknowledgement in PostProcessInvoke and sets re.CanAck in
			// ReplayMethodInvoke.
			EntityMapping em = m_os.FindEntityMapping(re.TypeId);
			if(em == null)
				return false;
			MethodMapping mm = em.FindMethodByIndex(re.MethodIndex);
			if(mm == null)
				return false;
			return mm.ConditionalAck < 0;
		}

		public bool ReplayMethodInvoke(IRedoLogEntry re, Guid fpid)
		{
			Assert.Argument(re, "re");
			AssertState();
			EntityMapping em = m_os.FindEntityMapping(re.TypeId);
			if(em == null)
			{
				Debug.WriteLine(" !> RMInvk: Invalid em");
				return false;
			}
			MethodMapping mm = em.FindMethodByIndex(re.MethodIndex);
			if(mm == null)
			{
				Debug.WriteLine(" !> RMInvk: Invalid mm");
				return false;
			}

			Thread.BeginThreadAffinity();
			try
			{
				// Arguments are decrypted inside the try, so a CryptographicException raised there
				// is logged and rethrown. The header takes the entry's own ids and its original
				// invocation date.
				object[] args = re.UnCryptArguments();
				ThreadMessageHeader h = ThreadMessageHeader.SetHeader(re.MessageId, re.Group, re.From, re.To, re.InvocationDate);
				try
				{
					h.IsReplay = true;
					this.Invoke(h, re.ObjectId, em, mm, args, re.TypeId, re.MethodIndex);
				}
				catch(InvalidMethodScopeException)
				{
					// An out-of-scope replay is acknowledged to fpid and rethrown; the outer
					// general catch then prints it and throws again.
					AcknowledgeMethodInvocation(re.MessageId, re.Group, fpid, Data.PeerId, TimeManager.Now);
					throw;
				}
				catch(Exception exc)
				{
					// Any other exception, including InvalidReplayContextException, first reaches
					// this catch, so MethodReplayed subscribers see it before the outer catches
					// run.
					MethodReplayedInvoke(exc, re.MessageId, em.Class, re.ObjectId, mm.Name, args);
					throw;
				}
				// CanAck is set only after a successful invoke.
				re.CanAck = mm.ConditionalAck < 0;
				// The replay source fpid, not re.From, is logged as the sender and receives any
				// automatic acknowledgement.
				this.PostProcessInvoke(re.ObjectId, em, mm, re.MessageId, re.Group, fpid, re.To, re.InvocationDate, TimeManager.Now, args);
				this.MethodReplayedInvoke(null, re.MessageId, em.Class, re.ObjectId, mm.Name, args);
				// For group messages, PeerMonitor is told that a message went to re.To in that
				// group.
				if(re.Group != Guid.Empty)
					PeerMonitor.MessageSentTo(re.To, re.Group);
				return true;
			}
			catch(CryptographicException cryptoEx)
			{
				Console.WriteLine("ReplayMethodInvoke : Can not replay method {0}. cause : {1}", re.MethodIndex, cryptoEx.Message);
				throw;
			}
			catch(InvalidReplayContextException invalidScopeEx)
			{
				// A failed causality check raised by Invoke is not rethrown: the entry's
				// LastInvalidReplay count goes up, the exception's CanReplayDelegate is stored on
				// the entry and false is returned.
				Console.WriteLine("Invalid replay context : method {0}({1} / Has delegate? {2}) - {3}", mm.Name, re.MethodIndex, invalidScopeEx.CanReplayDelegate != null, invalidScopeEx.Message);
				re.LastInvalidReplay++;
				re.CanReplayDelegate = invalidScopeEx.CanReplayDelegate;
				return false;
			}
			catch(Exception e)
			{
				Console.WriteLine("ReplayMethodInvoke : {0}", e);
				throw;
			}
			finally
			{
				ThreadMessageHeader.ResetHeader();
				Thread.EndThreadAffinity();
			}
		}

		private IRedoLogEntry GetRedoLog(Guid mid, Guid gid, Guid fpid, Guid tpid, Type t, Guid oid, int midx, object[] args)
		{
			Assert.Argument(t, "re");
			Assert.Argument(args, "args");
			AssertState();
			EntityMapping em = null;
			Assert.IsValid(em = m_os.FindEntityMapping(t));
			MethodMapping mm = null;
			Assert.IsValid(mm = em.FindMethodByIndex(midx));
			RedoLogEntry re;
			byte[] enc_data;
			byte[] hash;
			byte[] unenc_data;
			try
			{
				using(MemoryStream ms = new MemoryStream())
				{
					// Arguments are serialized, then hashed over the plain bytes and encrypted for
					// gid and tpid.
					SerializationHelper.SerializeObject(ms, args);
					unenc_data = ms.ToArray();
					try
					{
						hash = AbstractCryptoManager.GetManager().ComputeHash(unenc_data);
						enc_data = AbstractCryptoManager.GetManager().EncryptData(gid, tpid, unenc_data);
					}
					catch(CreditNotFoundException cEx)
					{
						// Without credits, the entry keeps the plain serialized bytes with a new
						// 16-byte array as hash, and a console note is written instead of failing.
						hash = new byte[16];
						enc_data = unenc_data;
						Console.WriteLine(".[INFO]. Method log without crypt. cause = {0}, \n\tmidx:{1}, gid={2}, fpid={3}, tpid={4}", cEx.Message, mm.MethodIndex, gid, fpid, tpid);
					}
					// The entry is stamped with TimeManager.Now and the mapped TypeId rather than
					// the CLR type.
					re = new RedoLogEntry(mid, gid, fpid, tpid, TimeManager.Now, em.TypeId, oid, midx, enc_data, hash);
				}
			}
			catch(Exception e)
			{
				// Any other failure writes the message ids and the exception to standard error and
				// rethrows.
				Console.Error.WriteLine("m:{0} g:{1} f:{2} t:{3}", mid, gid, fpid, tpid);
				Console.Error.WriteLine(e);
				throw;
			}
			return re;
		}

		public void LogMethodInvocation(Guid mid, Guid gid, Guid fpid, Guid tpid, Type t, Guid key, int method, params object[] args)
		{
			Assert.Argument(args, "args");
			AssertState();
			EntityMapping em = null;
			Assert.IsValid(em = m_os.FindEntityMapping(t));
			MethodMapping mm = null;
			Assert.IsValid(mm = em.FindMethodByIndex(method));
			// Logs without invoking. Unlike PostProcessInvoke, it ignores mm.Log and always
			// writes, with the conditional-ack flag false.
			m_rls.LogMethodInvocation(mid, gid, fpid, tpid, TimeManager.Now, em.TypeId, key, mm, args, false);
		}

		public void Invoke(ThreadMessageHeader mh, Guid oid, EntityMapping em, MethodMapping mm, object[] args, Guid tid, int m)
		{
			// Registering the id under the lock makes a second concurrent or repeated invoke of
			// the same message return silently; the id stays until MethodInvokedInvoke or
			// MethodReplayedInvoke removes it.
			lock(m_is_invoking)
			{
				if(!m_is_invoking.Contains(mh.Id))
					m_is_invoking.Add(mh.Id);
				else
					return;
			}
			// AlreadyReceived is read before the causality check. A causal method that fails the
			// check throws even when already received; a received message that passes the check
			// skips the object service call.
			bool received = m_rls.AlreadyReceived(mh.Id, false);
			if(mm.Causal && !this.CheckCausality(mh.Id, mh.Group, mh.From, mh.To, mh.Local, oid, em, mm, args))
				throw new InvalidReplayContextException("Error.NotCausalInvoke");
			if(!received)
			{
				Console.Out.WriteLine("(!)> Invoke (replay?{2}) {0} ({1})", mm.Name, mh.Id, mh.IsReplay);
				m_os.Invoke(mh, tid, oid, false, true, m, args);
			}
		}

		public void PostProcessInvoke(Guid oid, EntityMapping em, MethodMapping mm, Guid mid, Guid gid, Guid fid, Guid tid, DateTime local, DateTime dt, object[] args)
		{
			Console.WriteLine("VSM:log?[{0}] >\tlog >\tlog > {1}.{2} - Message [{3}] ", mm.Log, mm.Name, mm.Field, mid);
			if(mid != Guid.Empty)
			{
				Console.Out.WriteLine("Message Id:{0}\nMessage Group:{1}\nMessage From:{2}\nMessage To:{3}\n", mid, gid, fid, tid);
			}
			// Nothing is logged or acknowledged for methods whose mapping has Log off.
			if(!mm.Log)
				return;
			// A message with no group that is addressed to this peer is not written to the redo
			// log; any other message is logged, with the conditional-ack flag set when
			// ConditionalAck is zero or more.
			if(gid != Guid.Empty || tid != Data.PeerId)
				m_rls.LogMethodInvocation(mid, gid, fid, tid, local, em.TypeId, oid, mm, args, mm.ConditionalAck >= 0);
			else
			{
				Console.Out.WriteLine("\t Don't log invocation of '{0}' because it's only for me !", mm.Name);
			}
			// A negative ConditionalAck triggers an immediate acknowledgement from this peer to
			// fid, even when logging was skipped above.
			if(mm.ConditionalAck < 0)
			{
				AcknowledgeMethodInvocation(mid, gid, fid, Data.PeerId, dt);
			}
		}

		internal bool CheckCausality(Guid mid, Guid gid, Guid fid, Guid tid, DateTime dt, Guid oid, EntityMapping em, MethodMapping mm, object[] args)
		{
			AssertState();
			ICausalityManager cm;
			// Passes when the method is not causal or its entity has no causality manager;
			// otherwise the manager decides.
			if(mm.Causal && ((cm = em.CausalityManager) != null))
				return cm.CheckCausality(mid, gid, fid, tid, dt, oid, em, mm, args);
			return true;
		}

		public object[] UnCryptArguments(EntityMapping em, IRedoLogEntry re)
		{
			Assert.Argument(em, "em");
			Assert.Argument(re, "re");
			MemoryStream ms = null;
			MethodMapping mm = null;
			Assert.IsValid(mm = em.FindMethodByIndex(re.MethodIndex));
			try
			{
				// Loads the source ids recorded for this message into d, used as a set whose
				// values are always null.
				Dictionary<Guid, object> d = new Dictionary<Guid, object>();
				string sql = "SELECT source_id FROM t_redo_log_sources WHERE fk_message_id = @mid";
				using(DbDataReader dr = DbManager.ExecuteReader(null, sql, DbManager.GetDbParameter("@mid", re.MessageId)))
				{
					while(dr.Read())
					{
						DbManager.AssertDbNull(dr, 0);
						d.Add(dr.GetGuid(0), null);
					}
				}

				// An empty hash means the arguments are stored unencrypted. Otherwise they are
				// decrypted for the entry's group and target, and the hash of the decrypted bytes
				// must match ArgsHash, or SECryptoException is thrown.
				if(ByteArrayHelper.IsEmpty(re.ArgsHash))
					ms = new MemoryStream(re.Args);
				else
				{
					byte[] data = AbstractCryptoManager.GetManager().DeCryptData(re.Group, re.To, re.Args);
					byte[] h = AbstractCryptoManager.GetManager().ComputeHash(data);
					if(!ByteArrayHelper.AreEquals(h, re.ArgsHash))
						throw new SECryptoException(String.Format("Hash values are not identiques"));
					ms = new MemoryStream(data);
				}
				List<Guid> tb_rmv = new List<Guid>();
				object[] args = (object[])SerializationHelper.DeserializeObject(ms);
				Guid gid;
				try
				{
					// mm.ObjectKey is parsed as an argument index. If that argument is a Guid list
					// or a dictionary, every id not among the recorded sources is removed; for
					// example, [A, B, C] with sources {A, C} becomes [A, C].
					if(args[int.Parse(mm.ObjectKey)] is IList<Guid>)
					{
						foreach(object o in (IList)args[int.Parse(mm.ObjectKey)])
						{
							gid = (Guid)o;
							if(!d.ContainsKey(gid))
								tb_rmv.Add(gid);
						}
						// Removals are collected first and applied after enumeration, because
						// changing a collection while enumerating it throws.
						foreach(Guid g in tb_rmv)
						{
							gid = g;
							((IList)args[int.Parse(mm.ObjectKey)]).Remove(gid);
						}
					}
					else if(args[int.Parse(mm.ObjectKey)] is IDictionary)
					{
						foreach(object o in ((IDictionary)args[int.Parse(mm.ObjectKey)]).Keys)
						{
							gid = (Guid)o;
							if(!d.ContainsKey(gid))
								tb_rmv.Add(gid);
						}
						foreach(Guid g in tb_rmv)
						{
							gid = g;
							((IDictionary)args[int.Parse(mm.ObjectKey)]).Remove(gid);
						}
					}
				}
				catch(Exception ex)
				{
					// Any failure while filtering, including a non-numeric ObjectKey, is printed,
					// and the arguments are returned unfiltered or partly filtered.
					Console.WriteLine(ex.Message);
				}
				return args;
			}
			finally
			{
				// The stream is disposed on every path; after a hash mismatch it was never created
				// and is still null here.
				if(ms != null)
					ms.Dispose();
			}
		}

		public void DumpMarkedMessages()
		{
			m_mpi.DumpMarked();
		}

		public void DumpTransfert()
		{
			m_sm.Dump();
		}

		/// <summary>
		/// Forwards to the SynchroManager, so, like the dump methods, it needs Init to have run.
		/// </summary>
		public TransfertState GetTransfertInfos()
		{
			return m_sm.GetTransfertInfo();
		}
	}
}
