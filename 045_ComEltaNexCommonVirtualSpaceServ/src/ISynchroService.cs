using System;
using System.Collections.Generic;
using SEInterfaces;

namespace Com.EltaNex.Common.VirtualSpaceService
{
	/// <summary>
	/// What the synchronization layer (002 SynchroManager, UniCastTransferManager) asks of the redo log.
	/// </summary>
	public interface ISynchroService
	{
		void AcknowledgeMethodInvocation(Guid mid, Guid pid, DateTime dt);
		bool AlreadyReceived(Guid mid, bool includeTmp);
		List<IRedoLogEntry> GetMethodsSend(IList<Guid> mids);
		/// <summary>
		/// There are three outcomes, and callers must handle null apart from false.
		/// </summary>
		bool? AmIRegistered(Guid gid);
		List<Guid> GetUnsynchronizedPeers();
		/// <summary>
		/// This may be null, so check HasValue before reading the characteristics.
		/// </summary>
		GroupCharacteristic? GetGroupCharacteristics(Guid gid);
		DateTime GetEndMembershipDate(Guid gid, Guid pid);
		void ResetMethodInvocationAckForPeerForObject(Guid pid, Guid sid);
		string SearchGroup(string req);
		string SearchPeer(string req);
		List<IRedoLogEntry> CheckGroupOfPeer(Guid pid, Guid[] grps);
		void AskForSynchronizationAll(List<Guid> l, Guid pid, List<Guid> grps, int max);
		bool IsContentReceived(Guid gid, Guid did, Guid cid, long size);
		void GetGroupOfContent(Guid cid, out Guid gid, out Guid did);
	}
}
