/*
 * Intercepts synchronous calls on one context-bound object and decides, from the method mapping of
 * the object's type, whether each call runs locally, is sent to other peers, or both. Calls that
 * have no mapping pass straight to the next sink. Sending goes through Send. Send picks the
 * message id and the recipients from the method scope, invokes the call through the remoting proxy
 * once per recipient, and can write each send to the redo log and check causality. A per-thread
 * ThreadMessageHeader carries the replay, no-proxy, local-call and id flags between the sink and
 * the code it calls.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.TimeService;

#endregion

namespace Com.EltaNex.Common.VirtualSpaceService
{
    /// <summary>
    /// Implementation of IMessageSink
    /// </summary>
    public class VirtualizedObjectSink 
        : IMessageSink
    {
        /*****
        datas
        *****/

        /// <summary>
        /// A pointer to the next sink in the chain
        /// </summary>
        /// <see cref="IMessageSink"/>
        /// <see cref="IContributeObjectSink.GetObjectSink"/>
        private readonly IMessageSink m_next;

        /// <summary>
        /// A pointer to a Virtual Space Service (VOS) Provider
        /// implementing IVirtualSpaceService
        /// </summary>
        /// <see cref="IVirtualSpaceService"/>
        private readonly IVirtualSpaceService m_vss;

        /// <summary>
        /// A pointer to a Virtual Space Service (VOS) Provider
        /// implementing IObjectService
        /// </summary>
        /// <see cref="IObjectService"/>
        private readonly IObjectService m_os;


        /// <summary>
        /// A pointer to a Virtual Space Service (VOS) Provider
        /// implementing IVirtualSpaceRemotingMethods
        /// </summary>
        /// <see cref="IVirtualSpaceRemotingMethods"/>
        private IVirtualSpaceRemotingMethods m_proxy;

        /// <summary>
        /// The object that is intercepted by this sink
        /// </summary>
        private readonly object m_target;

        /// <summary>
        /// The type of the intercepted object
        /// Used for Virtual Space Service (VOS) Mapping
        /// </summary>
        private readonly System.Type m_target_type;

        /// <summary>
        /// The redo log that receives a record for each send of a method whose mapping has Log set.
        /// </summary>
        private readonly IRedoLogService m_rls;

        /// <summary>
        /// The mapping for the target's type. It supplies the type id and name, the key lookup and,
        /// optionally, a causality manager.
        /// </summary>
        private readonly EntityMapping m_em;

        /***********
        constructor
        ***********/

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="VirtualizedObjectSink"/> class 
        /// around a specified object and the next
        /// sink in the chain
        /// </summary>
        /// <param name="t">Target object</param>
        /// <param name="n">Next sink in the chain</param>
        /// <see cref="VirtualizedObjectContextProp.GetObjectSink"/>
        public VirtualizedObjectSink(MarshalByRefObject t, IMessageSink n) {
            Assert.Argument(n, "ims");

            m_target = t;
            // The target type is set only when the target is a transparent proxy. Otherwise it
            // stays null, and that null is what FindEntityMapping receives.
            if (
                RemotingServices.IsTransparentProxy(t)
            ) {
                m_target_type = RemotingServices.GetRealProxy(t).GetProxiedType();
            }

            m_next = n;

            // Each service is fetched once and asserted present, so construction fails early when
            // a singleton is missing.
            Assert.IsValid(m_vss = VirtualSpaceServiceSingleton.Get());
            Assert.IsValid(m_os = ObjectServiceSingleton.Get());
            Assert.IsValid(m_proxy = VirtualSpaceRemotingProxySingleton.Get());
            Assert.IsValid(m_rls = RedoLogServiceSingleton.Get());


            Assert.IsValid(m_em = m_os.FindEntityMapping(m_target_type));
        }

        #region IMessageSink Members
        public void AssertState()
        {
            Assert.State(m_em, "m_em");
            Assert.State(m_next, "m_next");
            Assert.State(m_vss, "m_vss");
            Assert.State(m_os, "m_os");
            Assert.State(m_rls, "m_rls");
        }

        /// <summary>
        /// Every synchronous message is treated as a method call and goes through Intercept.
        /// </summary>
        public IMessage SyncProcessMessage(
            IMessage msg) {

            Assert.Argument(msg, "msg");
            return Intercept((IMethodCallMessage)msg);
        }

        /// <summary>
        /// Asynchronous calls are not intercepted. They go straight to the next sink, with no
        /// mapping lookup and no sending.
        /// </summary>
        public IMessageCtrl AsyncProcessMessage(
            IMessage msg,
            IMessageSink replySink) {

            return m_next.AsyncProcessMessage(msg, replySink);
        }

        public IMessage Intercept(IMethodCallMessage mi) {
            try
            {

                ThreadMessageHeader tmh;
                MethodMapping mm = null;

                AssertState();

                // The header belongs to the current thread, so the flags set below are seen by the
                // nested calls made on this thread.
                tmh = ThreadMessageHeader.GetHeader();
               
                // A replayed call keeps the time it already carries. A fresh call is stamped with
                // the current time.
                if (!tmh.IsReplay)
                    tmh.Local = TimeManager.Now;

                // Check whether or not this object is
                // a member of a Virtual Object type that we know
                if (mi.MethodBase.DeclaringType == m_target_type)
                {
                    // Check whether or not the called method is a
                    // one we are supposed to intercept
                    mm = m_os.FindMethodMapping(m_target_type, mi.MethodName, (System.Type[])mi.MethodSignature);
                }

                // A method is mapped only when it is declared on the target type itself, so
                // inherited methods come through here with no mapping. With NoProxy set, LocalCall
                // is false and Id keeps its value. Otherwise LocalCall is true and Id is cleared
                // before the call is forwarded.
                if (mm == null || tmh.NoProxy)
                {
                    tmh.LocalCall = tmh.NoProxy ? false : true;
                    if (tmh.LocalCall)
                        tmh.Id = Guid.Empty;
                   
                    return  ProcessMessage(mi);
                }
            
                object k;
                IMethodReturnMessage imrmLocal = null;

                // Any scope other than remote runs the call locally first. Any scope other than
                // local is then sent, so a scope that is neither runs locally and is also sent.
                if (mm.ActionScope != ActionScopeEnum.remote)
                {
                    tmh.LocalCall = true;
                    tmh.Id = Guid.Empty;
                    imrmLocal= ProcessMessage(mi);

                }

                // If the local run failed, the exception is returned and nothing is sent to other
                // peers.
                if (imrmLocal != null && imrmLocal.Exception != null) return imrmLocal;

                if (mm.ActionScope != ActionScopeEnum.local)
                {
                    tmh.LocalCall = false;
                    // The key identifies this object to other peers and must be a Guid, because
                    // Send casts it.
                    Assert.IsValid(k = m_os.GetKey(m_em, m_target));
                    Send((Guid)k, mi.Args, mm);
                    Console.Out.WriteLine("VOS:log?[{0}] >\tlog >\tlog > {1}.{2}.{3} - Message [{4}] ",
                                              mm.Log, m_em.TypeName, mm.Name, mm.Field, tmh.Id);

                    if (tmh.Id != Guid.Empty)
                    {


                        Console.Out.WriteLine("Message Id:{0}\nMessage Group:{1}\nMessage From:{2}\nMessage To:{3}\n",
                            tmh.Id,
                             tmh.Group,
                              tmh.From,
                              tmh.To);
                    }
                }

                // When the call ran locally, its real result is returned even though it was also
                // sent.
                if (imrmLocal != null) return imrmLocal;
                


                // A remote-only call returns a response that has no return value.
                return new ConstructionResponse(null, mi);
            }
            catch (Exception e)
            {
                // The exception is traced and then rethrown unchanged, so callers still see the
                // original failure.
                Trace.WriteLine(String.Format("!> VOS Exception: {0}", e));
                throw;
            }

        }

        /// <summary>
        /// The result is null if the next sink returns something that is not a method return
        /// message.
        /// </summary>
        IMethodReturnMessage ProcessMessage(IMethodCallMessage imCall)
        {
            return m_next.SyncProcessMessage(imCall) as IMethodReturnMessage;

        }



        /// <summary>
        /// The fan-out scopes working_peers, members and joined_groups send once per recipient,
        /// each time with a new header MessageID, while the thread header keeps mid. For example, a
        /// group of three members gets three invocations and up to three log entries. The
        /// single-send scopes all, group and peer keep mid as the MessageID and are the only ones
        /// that check causality.
        /// </summary>
        private void Send(Guid k, object[] args, MethodMapping mm) {
          
          

            Guid mid;
           
            // With a conditional ack index, the message id comes from that call argument, which
            // must be a Guid. Otherwise a new id is generated.
            if (mm.ConditionalAck >= 0)
            {
                Console.Out.WriteLine("Conditional Ack => Message id = " + args[mm.ConditionalAck]);
                mid = (Guid)args[mm.ConditionalAck];
            }

            else
                mid = Guid.NewGuid();

            Guid group = Guid.Empty;
            Guid pid = Guid.Empty;
            // the proxy as it is now (a sink made before the space was initialised holds a local one)
            m_proxy = VirtualSpaceRemotingProxySingleton.Get();

            // Group and peer are still empty here. Each branch below fills the header's
            // destination fields.
            MessageHeader header = new MessageHeader(mid, (byte)PaquetKind.CausalPaquet, Data.PeerId, group, pid, CausalEventType.Remote|CausalEventType.Identified);

            switch (mm.MethodScope)
            {
                // Scope none sends nothing, logs nothing and checks no causality.
                case MethodScopeEnum.none:
                    return;

                case MethodScopeEnum.all:
                case MethodScopeEnum.joined_groups:
                case MethodScopeEnum.working_peers:
                    break;

                // Group and members scopes read a group id from a field. Peer scope reads a peer
                // id from a field. Any scope not listed here throws NotSupportedException.
                case MethodScopeEnum.group:
                case MethodScopeEnum.members:
                    group = (Guid)(GetData(m_target, args, mm));
                    break;

                case MethodScopeEnum.peer:
                    pid = (Guid)(GetData(m_target, args, mm));
                    break;

                default:
                    throw new NotSupportedException();
            }

            if (mm.MethodScope == MethodScopeEnum.working_peers)
            {
                List<Guid> workingPeers = PeerMonitor.GetWorkingPeers();
                if (workingPeers != null && workingPeers.Count > 0)
                {
                    foreach (Guid peer in PeerMonitor.GetWorkingPeers())
                    {
                        pid = peer;

                        // The header is reused, so each recipient's id, peer and group are
                        // overwritten before sending.
                        header.MessageID = Guid.NewGuid();
                        header.ToPeerID = pid;
                        header.ToGroupID = Guid.Empty;

                        // Thread affinity keeps the managed call on one OS thread while the thread
                        // header is bound. The header is reset in finally, so it does not leak
                        // into later calls on this thread, even when the invocation throws.
                        Thread.BeginThreadAffinity();
                        try
                        {
                            ThreadMessageHeader.SetHeader(mid, Guid.Empty, Data.PeerId, pid);

                            m_proxy.InvokeMethod(header, m_em.TypeId, k, mm.MethodIndex, args);
                        }
                        finally
                        {
                            ThreadMessageHeader.ResetHeader();
                            Thread.EndThreadAffinity();
                        }

                        // Each log entry records the per-recipient header values and is written
                        // only after the invocation returns without throwing.
                        if (mm.Log) m_rls.LogMethodInvocation(
                            header.MessageID,
                            header.ToGroupID,
                            header.FromPeerID,
                            header.ToPeerID,
                            TimeManager.Now,
                            m_em.TypeId,
                            k,
                            mm,
                            args,
                            false);
                    }
                }
            }
            else if (mm.MethodScope == MethodScopeEnum.members)
            {
                // An empty or null member list sends nothing.
                List<Guid> groupMembers = PeerMonitor.GetGroupMembers(group);

                if (groupMembers != null && groupMembers.Count > 0)
                {
                    foreach (Guid peer in groupMembers)
                    {
                        pid = peer;

                        header.MessageID = Guid.NewGuid();
                        header.ToPeerID = pid;
                        header.ToGroupID = group;

                        Thread.BeginThreadAffinity();
                        try
                        {
                            ThreadMessageHeader.SetHeader(mid, group, Data.PeerId, pid);
                            m_proxy.InvokeMethod(header, m_em.TypeId, k, mm.MethodIndex, args);
                        }
                        finally
                        {
                            ThreadMessageHeader.ResetHeader();
                            Thread.EndThreadAffinity();
                        }

                        if (mm.Log) m_rls.LogMethodInvocation(
                            header.MessageID,
                            header.ToGroupID,
                            header.FromPeerID,
                            header.ToPeerID,
                            TimeManager.Now,
                            m_em.TypeId,
                            k,
                            mm,
                            args,
                            false);
                    }
                }

            }
            else if (mm.MethodScope == MethodScopeEnum.joined_groups)
            {
                foreach (Guid g in Data.Groups)
                {
                    group = g;

                    header.MessageID = Guid.NewGuid();
                    // Peer id is still empty here, so each joined group is addressed as a whole.
                    header.ToPeerID = pid;
                    header.ToGroupID = group;

                    Thread.BeginThreadAffinity();
                    try
                    {
                        ThreadMessageHeader.SetHeader(mid, group, Data.PeerId, pid);
                        m_proxy.InvokeMethod(header, m_em.TypeId, k, mm.MethodIndex, args);
                    }
                    finally
                    {
                        ThreadMessageHeader.ResetHeader();
                        Thread.EndThreadAffinity();
                    }

                    if (mm.Log)
                        m_rls.LogMethodInvocation(
                            header.MessageID,
                            header.ToGroupID,
                            header.FromPeerID,
                            header.ToPeerID,
                            TimeManager.Now,
                            m_em.TypeId,
                            k,
                            mm,
                            args,
                            false);
                }
            }
            else
            {
                // In this branch the thread header is set but not reset afterwards.
                header.ToGroupID = group;
                header.ToPeerID = pid;

                // Binding thread message header
                ThreadMessageHeader.SetHeader(mid, group, Data.PeerId, pid);

                m_proxy.InvokeMethod(header, m_em.TypeId, k, mm.MethodIndex, args);

                // Causality is checked only when the mapping asks for it and the entity mapping
                // has a causality manager.
                if (mm.Causal && m_em.CausalityManager != null)
                    m_em.CausalityManager.CheckCausality(
                        header.MessageID,
                        header.ToGroupID,
                        header.FromPeerID,
                        header.ToPeerID,
                        TimeManager.Now,
                        k,
                        m_em,
                        mm,
                        args);



                if (mm.Log) m_rls.LogMethodInvocation(
                    header.MessageID,
                    header.ToGroupID,
                    header.FromPeerID,
                    header.ToPeerID,
                    Com.EltaNex.Common.TimeService.TimeManager.Now,
                    m_em.TypeId,
                    k,
                    mm,
                    args,
                    false);
            }
        }

        /// <summary>
        /// Looks up a value named by the mapping's field, either on one call argument or on the
        /// target object, and returns it for Send to cast to a Guid.
        /// </summary>
        private object GetData(object target, object[] args, MethodMapping mm)
        {
            Assert.Argument(target, "target");
            Assert.Argument(args, "args");
            Assert.Argument(mm, "mm");

            AssertState();

            object o;
            string field = mm.Field;
            switch (mm.FieldScope)
            {
                case FieldScopeEnum.argument:
                    o = m_os.FindObject(args[mm.ArgumentIndex], field);
                    break;

                case FieldScopeEnum.instance:

                    o = m_os.FindObject(target, field);
                    break;

                // Global scope and any unknown scope are rejected with NotSupportedException.
                case FieldScopeEnum.global:
                default:
                    throw new NotSupportedException();
            }

            return o;
        }
        #endregion

        #region IMessageSink Members



        /// <summary>
        /// Gets the next sink in the chain
        /// </summary>
        /// <see cref="IMessageSink"/>
        public IMessageSink NextSink {
            get { return m_next; }
        }

        #endregion
    }
}
