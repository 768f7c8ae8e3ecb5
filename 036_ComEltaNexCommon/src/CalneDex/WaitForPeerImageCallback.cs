/*
 * Handles a completed transfer of a peer's picture: it stores the data as content keyed by the
 * peer's id, reloads the peer's picture, and raises the peer created-or-modified notification.
 * That one id serves as DataId, DocumentId, ContentId and PeerId, while GroupId is always
 * Guid.Empty. The signature, reference and expected-size members, ForceSpecificReference and the
 * PieceSize setter all throw, so a caller must not use them with this callback. As with document
 * content, a non-null stream means in-memory delivery and null means a `.ct` file in the content
 * save path.
 */
using System;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.Global;
using System.IO;
using System.Diagnostics;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.CalneDex
{
    public class WaitForPeerImageCallback : IFileTransferCallback
    {
        readonly Guid m_image_id;
        readonly Guid m_peer_id;
        readonly Guid m_messageId;

        #region IFileTransferCallback Members

        public Guid MessageId
        {
            get { return m_messageId; }
        }

        public Guid GroupId
        {
            get { return Guid.Empty; }
        }

        public Guid PeerId
        {
            get { return m_peer_id; }
        }

        /// <summary>
        /// Returns the awaited data we are waiting for
        /// (it's a 'peer' Id)
        /// </summary>
        public Guid DataId
        {
            get { return m_image_id; }
        }		

        public int NbRetry
        {
            get { return m_nb_retry; }
            set { m_nb_retry = value; }
        }

        //
        // The awaited Document Id
        //
        public Guid DocumentId
        {
            get { return m_image_id; }
        }

        /// <summary>
        /// Associated content id
        /// </summary>
        public Guid ContentId
        {
            get { return m_image_id; }
        }

        /// <summary>
        /// To let the downloader sign his file.
        /// So the uploader can check it.
        /// </summary>
        public string DownloaderSign
        {
            // Always reads null, and assignments are ignored.
            get { return null; }
            set { }
        }

        //
        // The file size
        //
        public long ContentSize
        {
            get { return m_image_size; }
            set
            {
                // Write-once like the content callback, except that 0 is also rejected: only a
                // positive value replaces the initial -1.
                if (m_image_size < 0 && value > 0)
                    m_image_size = value;
            }
        }

        public int PieceSize
        {
            get
            {
                // Fixed at 128 KiB; any attempt to change it throws InvalidOperationException.
                return 128 * 1024;
            }
            set
            {
                throw new InvalidOperationException();
            }
        }

        public string ContentSign
        {
            get { throw new NotSupportedException(); }
        }

        public Guid ReferenceId
        {
            get { throw new NotSupportedException(); }
        }

        public int ExpectedSize
        {
            get { throw new NotSupportedException(); }
        }

        public string ExpectedSign
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        int m_nb_retry = 0;
        long m_image_size = -1;
        /// <summary>
        /// Both the image id and the peer id come from pid, because the picture content is stored
        /// under the peer's own id.
        /// </summary>
        public WaitForPeerImageCallback(Guid mid, Guid pid)
        {
            m_messageId = mid;
            m_image_id = pid;
            m_peer_id = pid;
        }

        #region IFileTransferCallback Members

        public void ForceSpecificReference(Guid refid, int size, string sign)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IFileTransferCallback Members

        public void FileTransferCompleted(Guid id)
        {
            FileTransferCompleted(id, null);
        }

        public void FileTransferCompleted(Guid id, Stream o)
        {
            Console.Out.WriteLine("\n#######################  Try completed Peer Image [{0}]", m_image_id);

            IPeer p;
            // The peer is loaded before either branch runs, because both reload its picture and
            // raise the notification for it.
            Assert.IsValid(p = Peer.m_manager.LoadPeerById(m_image_id));

            if (o != null)
            {
                lock (o)
                {
                    Assert.ReadStream(o);
                    long saved = o.Position;
                    try
                    {
                        o.Seek(0, SeekOrigin.Begin);
                        // The stream branch computes the signature from the stream and stores it
                        // without comparing it against any expected signature or size.
                        DbManager.AddContent(null, m_image_id, MD5Signature.Process(o), (int)o.Length, o);
						Peer.m_manager.LoadPicture(p);
						Peer.m_manager.PeerCreatedOrModifiedInvoke(null, false, p);
                    }
                    finally
                    {
                        // Restores the caller's stream position even if storing or notifying
                        // throws.
                        o.Seek(saved, SeekOrigin.Begin);
                    }
                }
            }
            else
            {
                string content_file = System.IO.Path.Combine(DbManager.ContentSavePath, string.Format("{0}.ct", m_image_id));
                FileInfo fi = new FileInfo(content_file);
                // If the file is missing, the method returns without reloading the picture or
                // notifying.
                if (!fi.Exists)
                {
                    Trace.WriteLine(string.Format("Image '{0}' from P2P not found", m_image_id));
                    return;
                }

                string sign = MD5Signature.Process(content_file);

                // The file is accepted when the announced size is unknown (0 or less) or matches
                // the file length. For example, an announced 2048 with a 2048-byte file is stored,
                // but a 1000-byte file is not.
                if (m_image_size <= 0 || m_image_size == fi.Length)
                {
                    DbManager.AddContent(null, m_image_id, sign, (int)fi.Length);
                }
                else
                {
                    Debug.WriteLine("Invalid received image for peer: " + this.m_image_id);
                    // On a size mismatch nothing is stored and the in-memory picture is cleared
                    // before the reload below.
                    p.Picture = null;
                }
				// The reload and notification run after either size outcome, so listeners also
				// learn that a picture was cleared.
				Peer.m_manager.LoadPicture(p);
				Peer.m_manager.PeerCreatedOrModifiedInvoke(null, false, p);
			}
            Console.Out.WriteLine("####################### Peer Image transfert Completed !!!!\n");

        }

        public void FileTransferFailed(Guid id)
        {
        }

        public bool GiveFileOpenInStream
        {
            get { return true; }
        }

        #endregion
    }
}
