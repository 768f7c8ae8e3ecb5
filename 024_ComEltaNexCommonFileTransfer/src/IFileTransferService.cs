/*
 * Declares a file transfer service that raises events for completion, waiting, fragment writes and
 * failure, and offers methods to send a stream, register a callback for a file's completion, query
 * sending or receiving state, and cancel registrations by id. The two delegates give the
 * signatures of the completion and failure events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.EltaNex.Common.MessageProcessor;

namespace Com.EltaNex.Common.FileTransfer
{
	public delegate void FileTransferCompletedHandler(Guid mid, MFileWrapper msg);
	public delegate void TransferFailedHandler(Guid mid, IFileTransferCallback cb);


	public interface IFileTransferService : IDisposable
	{
		event FileTransferCompletedHandler FileTransferCompleted;
		event FileTransferStillWaitingHandler FileTransferWaiting;
		event FileTransfertVariationHandler FileFragmentWritten;
		event TransferFailedHandler FileTransferFailed;

		void SendFile(Guid mid, Guid cid, Guid tgid, Guid tpid, Stream c, List<int> l);
		void UnregisterSendMessage(Guid cid);
		void RegisterForFileCompleted(Guid mid, Guid fid, IFileTransferCallback cb);
		Guid IsFileRegistered(Guid id);
		bool IsReceivingFile(Guid mid);
		bool IsSendingFile(Guid id);
		void CancelRegistration(Guid id);
	}
}
