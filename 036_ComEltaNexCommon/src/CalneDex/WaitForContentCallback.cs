/*
 * Handles the end of a file transfer for one document content: it checks the received data's MD5
 * signature against the expected one and, on a match, stores it through the document manager. The
 * constructor makes sure the source peer and group exist locally before any data arrives.
 * ForceSpecificReference may override the reference id, expected size and expected signature used
 * by the checks, and AskMsgAcknowledge sets a message to acknowledge once the content is stored.
 * Completion follows one of two paths: a non-null stream from the multicast transfer, or a null
 * stream meaning a `.ct` file already saved by the P2P fallback.
 */
using System;
using System.Diagnostics;
using System.IO;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.CalneDex
{
    public class WaitForContentCallback : IFileTransferCallback
    {
        readonly Guid m_messageId;
        readonly Guid m_group_id;
        readonly Guid m_document_id;
        readonly Guid m_content_id;
        readonly string m_content_sign;
        readonly Guid m_peer_id;
        /// <summary>
        /// Guid.Empty means no acknowledgement is sent after storing; AskMsgAcknowledge sets it.
        /// </summary>
        Guid m_ack_msg_id;
        readonly string m_doc_sign;
        int m_nb_retry = 0;
        /// <summary>
        /// -1 means the size is not known yet; the ContentSize setter accepts only the first
        /// non-negative value.
        /// </summary>
        long m_content_size = -1;
        /// <summary>
        /// Defaults to 128 KiB; the PieceSize setter refuses anything of 8 KiB or less.
        /// </summary>
        int m_piece_size = 128 * 1024;
        readonly DataContentType m_content_type = DataContentType.Invalid;
        Guid m_refId = Guid.Empty;

        /// <summary>
        /// Overrides set by ForceSpecificReference; null and -1 make ExpectedSign and ExpectedSize
        /// fall back to the content's own signature and size.
        /// </summary>
        string m_exp_sign = null;
        int m_exp_size = -1;

        public WaitForContentCallback(Guid mid, Guid gid, Guid did, string dsig, Guid cid, string csig, Guid pid, DataContentType contentType)
        {
            m_messageId = mid;
            m_group_id = gid;
            m_document_id = did;
            m_doc_sign = dsig;
            m_content_id = cid;
            m_content_sign = csig;
            m_peer_id = pid;
            m_ack_msg_id = Guid.Empty;
            //
            // Check the source peer,
            // We need to know this peer (and its crypto public key in order to process check its signature)
            // 
            IPeerService ps;
            Assert.IsValid(ps = PeerServiceSingleton.Get());
            IGroupService gs;
            Assert.IsValid(gs = GroupServiceSingleton.Get());
            // The peer and the group are looked up or created only when their id is non-empty.
            if (pid != Guid.Empty)
                Assert.Create(ps.FindOrCreatePeer(pid));
            if (gid != Guid.Empty)
                Assert.Create(gs.FindOrCreateGroup(gid));
            m_content_type = contentType;
        }

        #region IFileTransferCallback Members

        public Guid MessageId
        {
            get { return m_messageId; }
        }

        public Guid GroupId
        {
            get { return m_group_id; }
        }

        public Guid PeerId
        {
            get { return m_peer_id; }
        }

        /// <summary>
        /// Returns the awaited data we are waiting for
        /// (it's a 'content' Id)
        /// </summary>
        public Guid DataId
        {
            get { return m_content_id; }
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
            get { return m_document_id; }
        }

        //
        // The file size
        //
        public long ContentSize
        {
            get
            {
                return m_content_size;
            }
            set
            {
                // Write-once: a value is taken only while the size is still negative and the new
                // value is non-negative. For example, -1 then 5000 gives 5000, and a later 7000 is
                // ignored.
                if (m_content_size < 0 && value >= 0)
                    m_content_size = value;
            }
        }

        //
        // The File signature
        //
        public string ContentSign
        {
            get { return m_content_sign; }
        }

        /// <summary>
        /// The reference content id where the content is searched
        /// (and has already been transfered)
        /// </summary>
        public Guid ReferenceId
        {
            get { return m_refId; }
            internal set { m_refId = value; }
        }

        public int ExpectedSize
        {
            // A positive forced size wins; otherwise the content size is cast to int. With no
            // override and no known size this returns -1.
            get { return m_exp_size > 0 ? m_exp_size : (int)m_content_size; }
        }

        public string ExpectedSign
        {
            get { return m_exp_sign ?? m_content_sign; }
        }

        /// <summary>
        /// size of the file transfer buffer part
        /// </summary>
        public int PieceSize
        {
            get { return m_piece_size; }
            // For example, 8192 throws "too_small" while 8193 is accepted.
            set { if (value > 8 * 1024) m_piece_size = value; else throw new ArgumentException("too_small"); }
        }

        #endregion

        #region not IFileTransferCallback

        /// <summary>
        /// The associated content_id
        /// </summary>
        public Guid ContentId
        {
            get { return m_content_id; }
        }


        /// <summary>
        /// All three values are assigned as given. A size of 0 or less keeps ExpectedSize on
        /// ContentSize, and a null sign keeps ExpectedSign on the content signature.
        /// </summary>
        public void ForceSpecificReference(Guid refid, int size, string sign)
        {
            m_refId = refid;
            m_exp_sign = sign;
            m_exp_size = size;
        }

        public void AskMsgAcknowledge(Guid mid)
        {
            m_ack_msg_id = mid;
        }

        #endregion

        //
        // List of Functions
        //
        public void FileTransferCompleted(Guid id)
        {
            // A null stream selects the P2P file branch below.
            FileTransferCompleted(id, null);
        }

        public void FileTransferCompleted(Guid mid, Stream o)
        {
            try
            {
                Console.Out.WriteLine("\n############ [{0}]  Try completed File transfert '{1}'", mid, m_content_id);

                //
                // Content transfered by the 'multicast' file transfert 
                // (now note that the remote peer side IS responsible for releasing the source file if needed)
                //
                if (o != null)
                {
                    // Locks the stream because other code may hold it too. The position is saved,
                    // hashing starts from offset 0, and the finally block restores the position
                    // even if storing fails.
                    lock (o)
                    {
                        long saved = o.Position;
                        try
                        {
                            o.Seek(0, SeekOrigin.Begin);
                            string t_sign = MD5Signature.Process(o);
                            // On a mismatch the method logs and returns without storing or
                            // acknowledging, and unlike the P2P branch it throws nothing.
                            if (t_sign != ExpectedSign)
                            {
                                Trace.WriteLine("!> Error in File transfert completed: invalid received file ");
                                Trace.WriteLine(string.Format("\t\t Message ID: {0} \tContent Id: {1}", mid, m_content_id));
                                Trace.WriteLine(string.Format("\t\t From Frag received: {0} | Excepted: {1} | stream size: {2}", t_sign, ExpectedSign, o.Length));
                                return;
                            }
                            Console.Out.WriteLine(" [{0}] Save multicast stream", mid);
                            // The size stored is the full stream length, not ExpectedSize.
                            Document.m_manager.AddContent(m_document_id, m_doc_sign, m_refId, m_content_id, ExpectedSign, (int)o.Length, o);
                        }
                        finally
                        {
                            o.Seek(saved, SeekOrigin.Begin);
                        }
                    }
                }
                //
                // Content transfered by the 'fallback' P2P filetransfert
                //	(now note that the local peer side IS responsible for releasing the source file if needed)
                //
                else
                {
                    // The P2P branch expects "<content id>.ct" under DbManager.ContentSavePath; if
                    // the file is missing it returns silently with no acknowledgement.
                    string content_file = System.IO.Path.Combine(DbManager.ContentSavePath, string.Format("{0}.ct", m_content_id));
                    if (!File.Exists(content_file))
                    {
                        Trace.WriteLine(string.Format("Content '{0}' from P2P not found", m_content_id));
                        return;
                    }

                    //
                    // Check the file hash
                    // 
                    string sign = MD5Signature.Process(content_file);
                    if (sign == this.ExpectedSign)
                    {
                        Console.Out.WriteLine(" [{0}] Add P2P Content ", mid);
                        // If ExpectedSize is 0 or less, the file length is used instead. For
                        // example, an ExpectedSize of -1 with a 4096-byte file stores 4096.
                        int size = (this.ExpectedSize <= 0 ? (int)new FileInfo(content_file).Length : ExpectedSize);
                        Document.m_manager.AddContent(m_document_id, m_doc_sign, m_refId, m_content_id, ExpectedSign, size);
                    }
                    else
                    {
                        Trace.WriteLine(" !> Error in P2P File transfert Completed: invalid sign check for the file ");
                        Trace.WriteLine(string.Format("\t\t Message ID: {0} \tContent Id: {1}", mid, m_content_id));
                        Trace.WriteLine(string.Format("\t\t From Frag received: {0} | Excepted: {1}", sign, ExpectedSign));
                        // This exception escapes through the rethrow below, whereas every other
                        // exception is swallowed.
                        throw new InvalidHashCheckException();
                    }
                }

                // Runs only after a successful store. It acknowledges in both the redo log and the
                // virtual space service, passing the local peer id and the current time.
                if (m_ack_msg_id != Guid.Empty)
                {
                    Console.Out.WriteLine("\t Ack {0}", m_ack_msg_id);
                    RedoLogServiceSingleton.Get().AckMethodInvocation(m_ack_msg_id);
                    VirtualSpaceServiceSingleton.Get().AcknowledgeMethodInvocation(m_ack_msg_id, m_group_id, m_peer_id, Data.PeerId, TimeManager.Now);
                }

                Console.Out.WriteLine("#######################  File transfert Completed !!!!\n");
            }
            catch (InvalidHashCheckException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including one raised by AddContent or the acknowledgement
                // calls, is only logged, so the caller receives no error.
                Trace.WriteLine(string.Format("!!\t Error in File transfert Completed: {0}", e));
                Console.Out.WriteLine("#######################  ERROR in File transfert Completed !!!!\n");
            }
        }


        public void FileTransferFailed(Guid id)
        {
        }

        public bool GiveFileOpenInStream
        {
            get { return true; }
        }        
    }
}
