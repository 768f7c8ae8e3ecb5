/*
 * Declares the contract of the redo log: recording method invocations, acknowledging them, looking
 * them up, resetting or deleting them, and gathering entries for synchronisation requests. Several
 * members return nothing and take a list supplied by the caller. VirtualSpaceServerSide, for
 * instance, creates an empty list, passes it to AskForSynchronizationGroup and then reads its
 * Count, so that method fills the list it is given.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Com.EltaNex.Common.MessageProcessor;
using Com.EltaNex.Common.GroupService;

namespace Com.EltaNex.Common.VirtualSpaceService
{
    public interface IRedoLogService
    {
        void RegisterMessageProcessorInteract(Com.EltaNex.Common.MessageProcessor.IMessageProcessorInteract mpi);

        void FindMethodInvocation(List<RedoLogEntry> invocations, Guid gid, Guid tpid, Guid tid, Guid oid, Guid sid, int midx, bool tmp);
        void FindMethodInvocationSons(List<RedoLogEntry> invocations, Guid gid, Guid tpid, Guid tid, Guid oid, Guid sid, int midx, bool tmp, bool onlyChildrens);

        IRedoLogEntry GetMethodInvocation(Guid pid, Guid gid);

        void LogMethodInvocation(Guid mid, Guid gid, Guid fpid, Guid tpid, DateTime dt, Guid tid, Guid oid, MethodMapping mm, object []args, bool tmp);

        /// <summary>
        /// This overload returns a bool. The other AcknowledgeMethodInvocation overload also takes
        /// a peer and a date, and returns nothing.
        /// </summary>
        bool AckMethodInvocation(Guid mid);

        void ResetMethodInvocationAckForPeer(Guid pid);
        void ResetGroupMethodInvocationAckForPeer(Guid pid, Guid gid, bool prepareRestore);

        void ResetMethodInvocationAckForObject(Guid xpid, Guid tid, Guid oid, Guid sid);

        void EnableMethodInvocations(IDbTransaction t, List<Guid> sids, bool enable);

        void DeleteMethodInvocationForPeer(IDbTransaction tr, Guid mid, Guid oid);

        /// <summary>
        /// delPred is a Predicate over RedoLogEntry, so the caller supplies the per-entry test used
        /// by this deletion.
        /// </summary>
        void DeleteMethodInvocations(Type managerType, Guid oid, Guid gid, Guid tpid, Guid sid, int midx, Predicate<RedoLogEntry> delPred);
        void DeleteMethodInvocation(Guid gid, Guid tpid, Guid fpid, Guid tid, Guid oid, Guid sid, int midx, bool tmp);

        /// <summary>
        /// excludeMethods is a params array, so a caller may pass no method indexes at all.
        /// </summary>
        void DeleteMethodInvocationForGroup(IDbTransaction t, Guid gid, params int[] excludeMethods);

        RedoLogEntry GetMethodSend(Guid mid);

        void AskForSynchronizationAll(List<MessageForSyncEntry> l, Guid pid, List<IGroup> grps, int max, IRestaurationEntry re);

        bool HasMostRecentCalls(DateTime dt, Guid tid, Guid oid, int midx);
        /// <summary>
        /// VirtualSpaceServerSide.AcknowledgeMethodInvocation calls this with its acid and date
        /// before it raises the acknowledged event. Any exception thrown here is reported through
        /// that same event instead.
        /// </summary>
        void AcknowledgeMethodInvocation(Guid mid, Guid pid, DateTime dt);
        System.Collections.IList GetMethodsSend(System.Collections.IList ml);
        /// <summary>
        /// VirtualSpaceServerSide passes a fresh empty list here. Only when the call leaves the
        /// list non-empty does it send the list back through SyncRequestAcknowledge.
        /// </summary>
        void AskForSynchronizationGroup(System.Collections.IList l, Guid gid, Guid pid, int max);
        void AskForSynchronizationPeer(System.Collections.IList l, Guid pid, int max);
        bool GetLoggedMessageId(System.Collections.IList l);

        bool AlreadyReceived(Guid mid, bool includeTmp);
    }
}
