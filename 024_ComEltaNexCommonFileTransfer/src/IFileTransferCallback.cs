using System;
using System.IO;

namespace Com.EltaNex.Common.FileTransfer
{
    public delegate void FileTransferStartHandler(Guid mid);
    public delegate void FileTransferFailedHandler(Guid mid);
    /// <summary>
    /// gid, pid, mid, fid and the fragments still missing: null when nothing arrived, empty for a
    /// torrent's missing pieces.
    /// </summary>
    public delegate void FileTransferStillWaitingHandler(Guid gid, Guid pid, Guid mid, Guid fid, int[] frgs);
    /// <summary>
    /// Progress of a download in percent.
    /// </summary>
    public delegate void FileTransfertVariationHandler(Guid documentId, Guid contentId, int pct);

    /// <summary>
    /// Who waits for a file: the transfer it belongs to and what to do when it arrives or fails.
    /// </summary>
    public interface IFileTransferCallback
    {
        Guid MessageId { get; }
        Guid GroupId { get; }
        Guid PeerId { get; }
        Guid DataId { get; }
        Guid DocumentId { get; }
        Guid ContentId { get; }
        Guid ReferenceId { get; }
        int NbRetry { get; set; }
        int ExpectedSize { get; }
        string ExpectedSign { get; }
        int PieceSize { get; set; }
        bool GiveFileOpenInStream { get; }

        void ForceSpecificReference(Guid refid, int size, string sign);
        void FileTransferCompleted(Guid mid);
        void FileTransferCompleted(Guid mid, Stream content);
        void FileTransferFailed(Guid mid);
    }
}
