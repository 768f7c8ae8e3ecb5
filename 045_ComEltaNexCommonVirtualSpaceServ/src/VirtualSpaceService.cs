/*
 * Defines the public contract of the virtual space service and the remoting pair that carries its
 * calls between peers. Senders use the instance returned by
 * VirtualSpaceRemotingProxySingleton.Get, a VirtualSpaceRemotingProxy whose methods have empty
 * bodies. Once that type is registered as a well-known remoting client type, constructing it
 * yields a remoting proxy that forwards each OneWay call; before that, calls go nowhere. On the
 * receiving side, VirtualSpaceServerSide takes the manager, the object service and the redo log
 * service from their singletons when it is constructed. It routes each call to them and reports
 * caught exceptions through the manager's event-invoke methods. VirtualSpaceServiceSingleton holds
 * the single VirtualSpaceManager.
 */
using System;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.SystemEventManagement;

namespace Com.EltaNex.Common.VirtualSpaceService
{
	// Du bon usage de l'attribut OneWay !!!


	public interface IVirtualSpaceEvents
	{
        event MethodInvokedHandler MethodInvoked;
        event MethodInvocationAcknowledgedHandler MethodInvocationAcknowledged;
		event SynchronizationStartedHandler SynchronisationStarted;
        event SyncRequestAcknowledgedHandler SyncRequestAcknowledged;
        event SynchronizationAskedHandler SynchronizationAsked;
        /// <summary>
        /// SynchronisationStarted and SynchronizationStarted are two separate events of the same
        /// delegate type. Subscribing to one does not subscribe to the other.
        /// </summary>
        event SynchronizationStartedHandler SynchronizationStarted;
        event SynchronizationEndedHandler SynchronizationEnded;
        event SynchronizationForGroupHandler SynchronizationForGroup;
        event PowerChangedHandler PowerChanged;
        event SessionEndingHandler SessionEnding;
	}

	public interface IVirtualSpaceService : IVirtualSpaceEvents, IDisposable
	{
		bool IsLocalCall
		{
			get;
		}

		bool IsRemoteCall
		{
			get;
		}

        IRedoLogService RedoLogService
        {
            get;
        }

        int Port
        {
            get;
            set;
        }

        event FileTransfertVariationHandler FileFragmentReceived;

        event EventHandler<SearchResultEventArgs> GroupsFound;
        event EventHandler<SearchResultEventArgs> PeersFound;
        event EventHandler<GroupDeletedEventArgs> GroupDeletedNotified;
        event EventHandler<TransferInfo> TransfertInfoRequired;
        event EventHandler<TransferContent> TransfertContentRequired;

        void RemoveAllQueuedMessages(Guid gid, Guid pid);
        void ClearMessagesCache();

		void RegisterTypeVirtualSpace(Type t);

		void VolatileInvoke(Guid mid, Guid gid, Guid fpid, Guid tpid, Type t, Guid oid, int midx, object[] args, bool force);

        Guid InvokeMethod(Guid mid, Guid gid, Guid fid, Guid tid, Type t, Guid key, int method, params object[] args);
        // me permet d'appeler des methodes bloquee, pour la synchronisation
        bool ReplayMethodInvoke(IRedoLogEntry rle, Guid fpid);
		void LogMethodInvocation(Guid mid, Guid gid, Guid fpid, Guid tpid, Type t, Guid key, int method, params object[] args);

		bool AskForSynchronization();

        void AcknowledgeMethodInvocation(Guid mid, Guid gid, Guid pid, Guid acid, DateTime dt);
        void AcknowledgeMethodsInvocation(System.Collections.IList ml, Guid gid, Guid pid, Guid acid, DateTime dt);

        void AskForSynchronizationGroupFor(Guid gid, Guid pid, System.Collections.Generic.List<Guid> ids);
        void AskForSynchronizationGroup(Guid gid, Guid pid);
        void AskForSynchronizationPeer(Guid gid, Guid pid);
        void SyncRequestAcknowledge(Guid gid, Guid pid, System.Collections.IList ml);

        void AskReplayMethod(Guid mid, Guid pid, Guid tid);
        void AskReplayMethods(System.Collections.IList ml, Guid pid, Guid tid);

        void ReplayMethodsInvocation(Guid pid, System.Collections.IList rles);

        object[] UnCryptArguments(EntityMapping em, IRedoLogEntry re);

        bool DownloadData(IFileTransferCallback cb, Guid fpid);
        void SendData(Guid mid, Guid gid, Guid pid, Guid fid, Guid frmpid, int[] frgs);
        bool ReleaseData(Guid id);

        // utilise en interne, mais dois etre visible pour les proxy-remoting
        void MethodInvocationAcknowledgedInvoke(Exception e, Guid mid, Guid gid, Guid pid, Guid cid, DateTime dt);
        void SyncRequestAcknowledgedInvoke(Exception e, Guid gid, Guid pid, System.Collections.IList ml);
        /// <summary>
        /// VirtualSpaceServerSide calls SynchronizationAskedInvoke with a null exception after a
        /// successful group request, and with the caught exception and a null list when that
        /// request fails.
        /// </summary>
        void SynchronizationAskedInvoke(Exception e, Guid pid, Guid gid, System.Collections.IList ml);

		void Start();
        void StopNetworking();
        void StartNetworking();
        void InitService();
        
        void Init(string path);
        
        // called by server init
        void ActivateTrialMode();
        
        // Recherche sur le reseau un groupe ou un pair de recherche identifie par req.
        void SearchGroup(Guid sid, string req);
        void SearchPeer(Guid sid, string req);

        void RefreshPeersConnectionState();

        // Pour debug sur visuel
        void DumpMarkedMessages();
        void DumpTransfert();

        global::SEInterfaces.TransfertState GetTransfertInfos();
	}

    /// <summary>
    /// Every member returns void and is marked OneWay. A remoting caller therefore does not wait
    /// for the remote side, and receives neither a result nor an exception back.
    /// </summary>
    internal interface IVirtualSpaceRemotingMethods
    {
        #region DATA

        /// <summary>
        /// On the receiving side, VirtualSpaceServerSide hands the header, type id, key, method
        /// index and arguments unchanged to VirtualSpaceManager.InternalMethodInvoke.
        /// </summary>
        [OneWay]
        void InvokeMethod(MessageHeader mh, Guid tid, Guid key, int midx, object[] args);
        [OneWay]
        void InvokeMethodReplay(RedoLogEntry rle);
        [OneWay]
        void InvokeMethodsReplay(System.Collections.IList rles);

        #endregion

        /// <summary>
        /// In VirtualSpaceServerSide only this group variant queries the redo log. The peer,
        /// all-peers and all variants just raise SynchronizationAskedInvoke with no list.
        /// </summary>
        [OneWay]
        void AskForSynchronizationGroup(Guid gid, Guid pid, Guid cid, int max);
        [OneWay]
        void AskForSynchronizationPeer(Guid gid, Guid pid, Guid cid, int max);
        [OneWay]
        void AskForSynchronizationAllPeers(Guid pid, Guid cid, int max);
        [OneWay]
        void AskForSynchronizationAll(Guid pid, System.Collections.IList grps, Guid cid, int max);
        [OneWay]
        void SyncRequestAcknowledge(Guid gid, Guid pid, System.Collections.IList ml);
        [OneWay]
        void AskReplayMessages(System.Collections.IList ml, Guid pid);

        [OneWay]
        void AcknowledgeMethodInvocation(Guid mid, Guid gid, Guid pid, Guid acid, DateTime dt);
        [OneWay]
        void AcknowledgeMethodsInvocation(System.Collections.IList ml, Guid gid, Guid pid, Guid acid, DateTime dt);
        [OneWay]
        void AskForFile(Guid gid, Guid pid, Guid mid, Guid fid, Guid frmpid, int[] frgs);
    }

    /// <summary>
    /// Every body is empty, so a locally created instance does nothing when called. When the type
    /// is registered as a well-known client type, new returns a remoting proxy instead, and these
    /// bodies do not run on the caller's side.
    /// </summary>
    internal class VirtualSpaceRemotingProxy : SEService, IVirtualSpaceRemotingMethods
    {
        #region IVirtualSpaceRemotingMethods Members

        [OneWay]
        public void InvokeMethod(MessageHeader mh, Guid tid, Guid key, int midx, object[] args)
        {
        }

        [OneWay]
        public void InvokeMethodReplay(RedoLogEntry rle)
        {
        }

        [OneWay]
        public void InvokeMethodsReplay(System.Collections.IList rles)
        {
        }


        [OneWay]
        public void AskForSynchronizationGroup(Guid gid, Guid pid, Guid cid, int max)
        {
        }

        [OneWay]
        public void AskForSynchronizationPeer(Guid gid, Guid pid, Guid cid, int max)
        {
        }

        [OneWay]
        public void AskForSynchronizationAllPeers(Guid pid, Guid cid, int max)
        {
        }

        [OneWay]
        public void AskForSynchronizationAll(Guid pid, System.Collections.IList grps, Guid cid, int max)
        {
        }


        [OneWay]
        public void SyncRequestAcknowledge(Guid gid, Guid pid, System.Collections.IList ml)
        {
        }

        [OneWay]
        public void AskReplayMessages(System.Collections.IList ml, Guid pid)
        {
        }


        [OneWay]
        public void AcknowledgeMethodInvocation(Guid mid, Guid gid, Guid pid, Guid acid, DateTime dt)
        {
        }

        [OneWay]
        public void AcknowledgeMethodsInvocation(System.Collections.IList ml, Guid gid, Guid pid, Guid acid, DateTime dt)
        {
        }


        /// <summary>
        /// This method is not part of IVirtualSpaceRemotingMethods, so code holding the interface
        /// returned by Get cannot reach it.
        /// </summary>
        [OneWay]
        public void AcknowledgeSynchronizationRequest(Guid pid, System.Collections.IList ml)
        {
        }


        [OneWay]
        public void AskForFile(Guid gid, Guid pid, Guid mid, Guid fid, Guid frmpid, int[] frgs)
        {
        }


        #endregion
    }

    internal class VirtualSpaceRemotingProxySingleton
    {
        // private constructor
        private VirtualSpaceRemotingProxySingleton()
        {
        }

        // Singleton pattern implementation
        private static IVirtualSpaceRemotingMethods m_instance;
        /// <summary>
        /// Set to true once an instance was built while the proxy type was registered. From then
        /// on, Get returns m_instance without checking the registration again.
        /// </summary>
        private static bool m_stub;

        /// <summary>
        /// Returns the one instance; made again once the stub is registered (VirtualSpaceManager.Init):
        /// one made before (an object used before the space is initialised) is local and sends nothing.
        /// </summary>
        public static IVirtualSpaceRemotingMethods Get()
        {
            // As long as no registered instance exists, every call checks the remoting
            // configuration again.
            if (!m_stub)
            {
                bool stub = System.Runtime.Remoting.RemotingConfiguration.IsWellKnownClientType(typeof(VirtualSpaceRemotingProxy)) != null;
                // Builds a new instance when none exists yet or when the type is now registered.
                // Example: a first Get before registration makes a local instance and leaves
                // m_stub false. The next Get after registration replaces it with a remoting proxy
                // and sets m_stub true. Every later call returns that proxy directly.
                if (m_instance == null || stub)
                {
                    m_instance = new VirtualSpaceRemotingProxy();
                    m_stub = stub;
                }
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Receiving end of IVirtualSpaceRemotingMethods. As a ContextBoundObject it lives in a
    /// remoting context, and it delegates each call to the manager or the redo log service fetched
    /// at construction.
    /// </summary>
    internal class VirtualSpaceServerSide : System.ContextBoundObject, IVirtualSpaceRemotingMethods
    {
        /// <summary>
        /// Checks all three collaborators before work that depends on them;
        /// AcknowledgeMethodsInvocation and AskForSynchronizationGroup call it.
        /// </summary>
        public void AssertState()
        {
            Assert.State(m_vsm, "m_vss");
            Assert.State(m_os, "m_os");
            Assert.State(m_rls, "m_rls");
        }

        internal VirtualSpaceServerSide()
        {
            // The as cast gives null if the service singleton is not a VirtualSpaceManager.
            // VirtualSpaceServiceSingleton below creates one, so the cast holds.
            Assert.IsValid(m_vsm = VirtualSpaceServiceSingleton.Get() as VirtualSpaceManager);
            Assert.IsValid(m_os = ObjectServiceSingleton.Get());
            Assert.IsValid(m_rls = RedoLogServiceSingleton.Get());
        }

        /// <summary>
        /// These null field initialisers run before the constructor body, so the assignments made
        /// in the constructor are the values that remain.
        /// </summary>
        private VirtualSpaceManager m_vsm = null;
        private IObjectService m_os = null;
        private IRedoLogService m_rls = null;

        #region IVirtualSpaceRemotingMethods Members

        /// <summary>
        /// There is no state check or exception handling here. An exception from
        /// InternalMethodInvoke propagates into the remoting layer, and a OneWay sender never sees
        /// it.
        /// </summary>
        public void InvokeMethod(MessageHeader mh, Guid _tid, Guid _oid, int _m, object[] _args)
        {
            m_vsm.InternalMethodInvoke(mh, _tid, _oid, _m, _args);
        }

        /// <summary>
        /// A replay arriving here is only traced in debug mode; no entry is applied.
        /// </summary>
        public void InvokeMethodReplay(RedoLogEntry rle)
        {
            Trace.WriteLineIf(Data.DebugMode, "not_supported IMR");
        }

        /// <summary>
        /// Same as the single replay: the list is traced in debug mode and otherwise ignored.
        /// </summary>
        public void InvokeMethodsReplay(System.Collections.IList rles)
        {
            Trace.WriteLineIf(Data.DebugMode, "not_supported IMsR");
        }

        /// <summary>
        /// Records the acknowledgement in the redo log, then reports success through the manager.
        /// gid and pid go only to the event, not to the log. On failure the same event fires with
        /// the exception, which is not rethrown, so a batch continues with the next id.
        /// </summary>
        public void AcknowledgeMethodInvocation(Guid mid, Guid gid, Guid pid, Guid acid, DateTime dt)
        {
            try
            {
                m_rls.AcknowledgeMethodInvocation(mid, acid, dt);
                m_vsm.MethodInvocationAcknowledgedInvoke(null, mid, gid, pid, acid, dt);
            }
            catch (Exception e)
            {
                m_vsm.MethodInvocationAcknowledgedInvoke(e, mid, gid, pid, acid, dt);
            }
        }

        public void AcknowledgeMethodsInvocation(System.Collections.IList ml, Guid gid, Guid pid, Guid acid, DateTime dt)
        {
            Assert.Argument(ml, "mids");
            AssertState();

            // foreach casts each element of the non-generic list to Guid. An element that is not a
            // Guid throws InvalidCastException, after the earlier ids have already been
            // acknowledged.
            foreach (Guid mid in ml)
            {
                Console.Out.WriteLine("ack >\tack >\tack >\tack > Ack Method of message [{0}]", mid);

                AcknowledgeMethodInvocation(mid, gid, pid, acid, dt);
            }
        }

        public void AskForSynchronizationGroup(Guid gid, Guid pid, Guid cid, int max)
        {
            // /!\ ATTENTION, la focntion m_vsm.AskForSynchronization appelle une focntion synchrone 
            // dont l'appel dans le thread de reception des message net.
            // Le message retourner sera alors la reponse des appels distants realises par cette methode (RME).
            // Cela signifie que ces appels distants ne seront jamais traite par le thread net !!
            // Et donc bloquer !!
            // Systeme de dead lock !! 
            // Il faut donc retourner sur la boucle du thread Net par un
            // appel Asynchrone (meme thread) ou via le scheduling d'une action.
            // Pour resoudre il suffit juste de retirer l'appel de la fonction synchronisation, 
            // le retirer sur les methodes proxy

            // - Si '(gid == Guid.Empty && pid == Guid.Empty)' alors demande a tous mes pairs pour touts les groupes
            // - Si '(gid == Guid.Empty && pid != Guid.Empty)' alors demande au pair pid pour tous les groupes
            // - Si '(gid != Guid.Empty && pid == Guid.Empty)' alors demande a tous mes pairs pour le groupe gid
            // - Si '(gid != Guid.Empty && pid != Guid.Empty)' alors demande a tous mes pairs pour le group gid (pid externe)
            AssertState();

            try
            {
                // The redo log fills this new list. Only a non-empty result is sent back through
                // SyncRequestAcknowledge, but the asked event fires with the list either way.
                System.Collections.IList rle = CollectionsFactory.CreateArrayList();
                m_rls.AskForSynchronizationGroup(rle, gid, pid, max);
                if (rle.Count > 0)
                    m_vsm.SyncRequestAcknowledge(gid, pid, rle);
                m_vsm.SynchronizationAskedInvoke(null, pid, gid, rle);
            }
            catch (Exception e)
            {
                // On failure the event receives the exception and a null list, and the exception
                // is then rethrown. Because the call is OneWay, a remote sender does not receive
                // it.
                m_vsm.SynchronizationAskedInvoke(e, pid, gid, null);
                throw;
            }
        }

        /// <summary>
        /// Makes no redo log query; it only raises the asked event, with a null list.
        /// </summary>
        public void AskForSynchronizationPeer(Guid gid, Guid pid, Guid cid, int max)
        {
            // gid refere le groupe par lequel pid nous contacte
            m_vsm.SynchronizationAskedInvoke(null, pid, gid, null);
        }

        public void AskForSynchronizationAllPeers(Guid pid, Guid cid, int max)
        {
            // The group is reported as Guid.Empty, and the list passed to the event is null.
            m_vsm.SynchronizationAskedInvoke(null, pid, Guid.Empty, null);
        }

        public void AskForSynchronizationAll(Guid pid, System.Collections.IList grps, Guid cid, int max)
        {
            // Like AskForSynchronizationAllPeers, this reports Guid.Empty as the group and a null
            // list.
            m_vsm.SynchronizationAskedInvoke(null, pid, Guid.Empty, null);
        }

        /// <summary>
        /// An acknowledgement list arriving here is only traced in debug mode.
        /// </summary>
        public void SyncRequestAcknowledge(Guid gid, Guid pid, System.Collections.IList ml)
        {
            Trace.WriteLineIf(Data.DebugMode, "not_supported SRA");
        }

        /// <summary>
        /// A replay request arriving here is only traced in debug mode; nothing is resent.
        /// </summary>
        public void AskReplayMessages(System.Collections.IList ml, Guid pid)
        {
            Trace.WriteLineIf(Data.DebugMode, "not_supported ARM");
        }

        public void AskForFile(Guid gid, Guid pid, Guid mid, Guid fid, Guid frmpid, int[] frgs)
        {
            // frgs may be null, in which case the trace shows a dash instead of a fragment count.
            Console.Out.WriteLine("Ask '{0}' for file '{1}' ({2} fragments)", mid, fid, frgs == null ? "-" : "" + frgs.Length);

            // Sends only when this peer is the target. A non-empty pid must equal Data.PeerId;
            // with an empty pid and a non-empty gid, this peer must be a member of gid. Example:
            // pid and gid both empty passes both tests and sends, while a pid naming another peer
            // only traces and stops.
            if ((pid != Guid.Empty && pid != Data.PeerId) ||
                (pid == Guid.Empty && gid != Guid.Empty && !Data.IsMemberGroupID(gid)))
            {
                Trace.WriteLine(string.Format("Not sending file: I am not the dest {0} [{1}]", pid != Guid.Empty ? "Peer" : "Group", pid != Guid.Empty ? (object)pid : (object)gid));
            }
            else
                m_vsm.SendData(mid, gid, pid, fid, frmpid, frgs);
        }
        #endregion
    }

    /// <summary>
    /// Marked Serializable so instances can be serialised, for example across remoting. It declares
    /// only the parameterless constructor.
    /// </summary>
    [Serializable]
    public class VirtualSpaceServiceException : EltaNexException
    {
        public VirtualSpaceServiceException() : base() { }
    }

    /// <summary>
    /// The static field initialiser creates one VirtualSpaceManager before first use. Get returns
    /// that same instance on every call, and nothing here replaces it.
    /// </summary>
    public sealed class VirtualSpaceServiceSingleton
    {
        // private constructor
        private VirtualSpaceServiceSingleton()
        {
        }

        // Singleton pattern implementation
        private static IVirtualSpaceService m_instance = new VirtualSpaceManager();

        public static IVirtualSpaceService Get()
        {
            return m_instance;
        }
    }

    public interface IGroupRestauration : IRestaurationEntry
    {
        System.Collections.Generic.List<Guid> Groups { get; }
    }

    /// <summary>
    /// Only Closed and ClosingCause are settable; the ids and the creation date are read-only.
    /// IRedoLogService.AskForSynchronizationAll takes an entry of this type.
    /// </summary>
    public interface IRestaurationEntry
    {
        Guid Id
        {
            get;
        }

        Guid Peerid
        {
            get;
        }

        bool Closed
        {
            get;
            set;
        }

        DateTime CreationDate
        {
            get;
        }

        /// <summary>
        /// Holds Normal or Collision; Normal is the enum's zero value, and so the default.
        /// </summary>
        RestaurationClosingReason ClosingCause
        {
            get;
            set;
        }
    }
}
