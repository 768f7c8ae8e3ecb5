/*
 * Manages incoming and outgoing file transfers on a FileTransferChannel and runs a background
 * guard thread that re-requests files that have stalled. Callers register an IFileTransferCallback
 * under a message id, and channel events (completed, failed, fragment written, message
 * unregistered) are routed to that callback before the registration is dropped. Outgoing sends are
 * tracked per message with the peers they target, so a peer going offline can cancel a send nobody
 * is waiting for. The guard counts active receptions against the MCMaxDownload budget, raises
 * FileTransferWaiting for files with nothing arriving, and gives up after five unanswered asks by
 * raising FileTransferFailed. FileTransferServiceSingleton creates one shared manager on first
 * Init.
 */
namespace Com.EltaNex.Common.FileTransfer
{
    using Db.Access;
    using Global;
    using MessageProcessor;
    using MonoTorrent.Client;
    using MonoTorrent.Client.Messages;
    using Network;
    using ToolBox;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Threading;
    using System.Diagnostics;

    #region Dispatcher

    #region Public

    /// <summary>
    /// Class that implements <see cref="IFileTransferService"/> 
    /// and <see cref="IDisposable"/> interfaces.
    /// </summary>
    internal class FileTransferManager : IFileTransferService, IDisposable
    {
        /// <summary>
        /// Timeout in milliseconds of the guard's wait between passes; WakeUpGuard ends the wait
        /// early.
        /// </summary>
        private readonly static int WAIT_TIME_BEFORE_DOWNLOAD = 5000;

        #region Fields


        /// <summary>
        /// Directory where are files.
        /// </summary>
        private DirectoryInfo m_base_dir_incoming;

        /// <summary>
        /// List of callback for incoming messages.
        /// </summary>
        private Dictionary<Guid, IFileTransferCallback> m_callback_list;

        /// <summary>
        /// Maps a sent message id to the peer ids it targets. An entry goes when its message is
        /// unregistered by the channel or when every listed peer goes offline.
        /// </summary>
        private Dictionary<Guid, List<Guid>> m_files_transfert_ttl;

        /// <summary>
        /// The <see cref="FileTransferChannel"/> used to send and receive files.
        /// </summary>
        private FileTransferChannel m_ftc;

        /// <summary>
        /// Background thread running GuardWaitingFileTransfer; started by the constructor and
        /// joined by Dispose.
        /// </summary>
        private Thread m_guard;

        /// <summary>
        /// The <see cref="INetworkChannel"/> used to send info.
        /// </summary>
        private INetworkChannel m_nc;

        /// <summary>
        /// Store temporarly the Guid of sent message of the file transfer. Used to resend the file in case of
        /// waiting time elapse.
        /// </summary>
        private Dictionary<Guid, Guid> m_pending_send;

        /// <summary>
        /// Field who contains register callback for MC torrent file.
        /// </summary>
        private Dictionary<TorrentManager, IFileTransferCallback> m_torrent_callback;
        #endregion

        /// <summary>
        /// Raised through FileTransferWaitingInvoke by the guard to ask for a file, or for only the
        /// listed fragments of it, to be sent again.
        /// </summary>
        private event FileTransferStillWaitingHandler m_ft_waiting;

        /// <summary>
        /// Raised by the guard with the callback's message id and the callback once a transfer has
        /// hit the retry limit.
        /// </summary>
        public event TransferFailedHandler FileTransferFailed;

        /// <summary>
        /// Checks the three fields that most public methods depend on; Dispose sets m_ftc to null,
        /// so calls that run this check after disposal are checked against a null channel.
        /// </summary>
        public void AssertState()
        {
            Assert.State(m_callback_list, "m_callback_list");
            Assert.State(m_base_dir_incoming, "m_base_dir_incoming");
            Assert.State(m_ftc, "m_ftc");
        }

        /// <summary>
        /// Auto-reset, so each Set releases only the guard's next timed WaitOne and then resets
        /// itself.
        /// </summary>
        private AutoResetEvent are = new AutoResetEvent(false);

        /// <summary>
        /// Loop flag of the guard thread; cleared by Dispose under the m_callback_list lock before
        /// pulsing it.
        /// </summary>
        bool isRunning = true;

        bool isDisposed = false;

        /// <summary>
        /// Every channel and PeerMonitor handler is attached before the guard thread starts, so the
        /// guard never runs against an unwired channel. PeerMonitor.PeerStateChanged is a static
        /// event.
        /// </summary>
        public FileTransferManager(INetworkChannel nc, DirectoryInfo dir)
        {
            Assert.Argument(dir, "dir");
            Assert.Directory(dir.FullName, "dir");


            m_base_dir_incoming = dir;

            m_pending_send = new Dictionary<Guid, Guid>();
            m_callback_list = new Dictionary<Guid, IFileTransferCallback>();
            m_torrent_callback = new Dictionary<TorrentManager, IFileTransferCallback>();

            m_nc = nc;


            m_ftc = new FileTransferChannel(m_base_dir_incoming);
            m_ftc.MessageUnregistered += new EventHandler<MessageEventArgs>(m_ftc_MessageUnregistered);
            m_ftc.FileTransferCompleted += new FileTransferCompletedHandler(NotifyFileCompleted);
            m_ftc.FileTransferFailed += new FileTransferFailedHandler(NotifyFileFailed);
            m_ftc.FragmentWritten += new EventHandler<FragmentWrittenArgs>(NotifyFragmentWritten);
            m_files_transfert_ttl = new Dictionary<Guid, List<Guid>>();
            PeerMonitor.PeerStateChanged += new EventHandler<PeerStateEventArgs>(PeerMonitor_PeerStateChanged);


            m_guard = new Thread(GuardWaitingFileTransfer);
            m_guard.Start();
        }

        /// <summary>
        /// Maximum torrent allowed to be downloading.
        /// </summary>
        public int MaxMCDownload
        {
            // Read and parsed from the network channel's settings on every access, so a changed
            // value takes effect on the guard's next pass; int.Parse throws if the setting is not
            // an integer.
            get
            {
                return int.Parse(m_nc.GetValue("MCMaxDownload"));
            }
        }

        /// <summary>
        /// Subscriptions go straight to the channel's own event, so they are lost when Dispose
        /// closes and clears m_ftc, and adding or removing afterwards throws
        /// InvalidOperationException.
        /// </summary>
        public event FileTransferCompletedHandler FileTransferCompleted
        {
            add
            {
                if (m_ftc == null)
                    throw new InvalidOperationException();

                m_ftc.FileTransferCompleted += value;
            }
            remove
            {
                if (m_ftc == null)
                    throw new InvalidOperationException();

                m_ftc.FileTransferCompleted -= value;
            }
        }

        public event FileTransferStillWaitingHandler FileTransferWaiting
        {
            add { m_ft_waiting += value; }
            remove { m_ft_waiting -= value; }
        }

        /// <summary>
        /// Raises the waiting event only when it has subscribers. A null frgs asks for the whole
        /// file; an array lists the fragments still missing.
        /// </summary>
        public void FileTransferWaitingInvoke(Guid gid, Guid pid, Guid mid, Guid fid, int[] frgs)
        {
            if (m_ft_waiting != null)
                m_ft_waiting.Invoke(gid, pid, mid, fid, frgs);
        }

        /// <summary>
        /// When the channel drops a message, its target-peer entry goes, and so does any
        /// pending-send entry pointing at it. m_pending_send is keyed by content id, so this takes
        /// a reverse search over its values, and only the first matching key is removed.
        /// </summary>
        private void m_ftc_MessageUnregistered(object sender, MessageEventArgs e)
        {
            lock (m_files_transfert_ttl)
            {
                if (m_files_transfert_ttl.ContainsKey(e.Message.Id))
                {
                    m_files_transfert_ttl[e.Message.Id].Clear();
                    m_files_transfert_ttl.Remove(e.Message.Id);
                }
            }

            lock (m_pending_send)
            {
                if (m_pending_send.ContainsValue(e.Message.Id))
                {
                    Guid gid = Guid.Empty;
                    foreach (Guid key in m_pending_send.Keys)
                        if (m_pending_send[key] == e.Message.Id)
                        {
                            gid = key;
                            break;
                        }

                    m_pending_send.Remove(gid);
                }
            }
        }

        /// <summary>
        /// Reacts to every state change that is not a confirmed online state, including a null
        /// IsOnline. The departed peer is struck from every sent message's target list. Messages
        /// left with no targets are collected first and removed after the enumeration, and a send
        /// still running is cancelled. Example: message M targets peers A and B; A leaving leaves
        /// [B], and B leaving then cancels M.
        /// </summary>
        private void PeerMonitor_PeerStateChanged(object sender, PeerStateEventArgs e)
        {
            // when client receive the peer disconnection event:
            if (e.IsOnline.HasValue && e.IsOnline.Value)
                return;
            // clear the pending waiting list...
            List<Guid> to_remove = new List<Guid>();
            lock (m_files_transfert_ttl)
            {
                foreach (KeyValuePair<Guid, List<Guid>> kp in m_files_transfert_ttl)
                    if (kp.Value.Contains(e.PeerId))
                    {
                        kp.Value.Remove(e.PeerId);
                        if (kp.Value.Count == 0)
                            to_remove.Add(kp.Key);
                    }

                // ensuite supprime les messages d'envoi ou de reception de fichier
                foreach (Guid mid in to_remove)
                {
                    if (IsSendingFile(mid))
                        CancelFileTransfert(mid);
                    m_files_transfert_ttl.Remove(mid);
            }
            }
        }

        /// <summary>
        /// Looks up the message id last recorded for this content id by SendFile and asks the
        /// channel to unregister it. Unknown content ids are ignored.
        /// </summary>
        public void UnregisterSendMessage(Guid cid)
        {
            if (!m_pending_send.ContainsKey(cid))
                return;

            m_ftc.UnRegisterSendMessage(m_pending_send[cid]);
        }

        /// <summary>
        /// Shutdown order: clear isRunning, pulse m_callback_list to release a guard blocked in
        /// Monitor.Wait, set the event to end its timed wait, then close the channel. The guard is
        /// joined outside the lock so it can take m_callback_list again to finish its pass.
        /// </summary>
        public void Dispose()
        {
            if (m_callback_list == null)
                return;

            if (!isDisposed)
            {
                lock (m_callback_list)
                {
                    isRunning = false;
                    Monitor.Pulse(m_callback_list);
                    WakeUpGuard();

                    if (m_ftc != null)
                    {
                        m_ftc.Close();
                        m_ftc = null;
                    }

                    m_callback_list.Clear();
                }
            }

            m_guard.Join();
            isDisposed = true;
        }

        /// <summary>
        /// Send a file to.
        /// </summary>
        /// <param name="mid">The Message Id that will be send to the network.</param>
        /// <param name="cid">The Content id of the file.</param>
        /// <param name="tgid">The Target Peer Id.</param>
        /// <param name="c">The file to send.</param>
        public void SendFile(Guid mid, Guid cid, Guid tgid, Guid tpid, Stream c, List<int> frgs)
        {
            // The stream length is cast to int and the stream is rewound before wrapping, so
            // sending always starts from byte zero whatever the caller's position was.
            Assert.ReadStream(c);
            AssertState();

            int length = (int)c.Length;
            c.Seek(0, SeekOrigin.Begin);

            MFileWrapper wrapper = new MFileWrapper(mid, c, length);
            // The causal event type packs the MFile head-level type into bits 16 to 23 and the
            // FileFragment streaming type into the low byte.
            MessageHeader hd = new MessageHeader(mid, (byte)TopLevelMessageType.MFile,
                Data.PeerId, tgid, Guid.Empty,
                (CausalEventType)((byte)HeadLevelMessageType.MFile << 16 | (byte)FileTransferStreamingType.FileFragment));

            // When a fragment list is given it rides on the header, so only those fragments are
            // requested to be resent instead of the whole file.
            if (frgs != null)
                hd.AttachedParameters = frgs;

            // Records the target peer so PeerMonitor_PeerStateChanged can cancel the send once
            // every target has gone offline; a repeated send to the same peer is not listed twice.
            lock (m_files_transfert_ttl)
            {
                if (!m_files_transfert_ttl.ContainsKey(mid))
                {
                    m_files_transfert_ttl.Add(mid, new List<Guid>());
                }

                if (!m_files_transfert_ttl[mid].Contains(tpid))
                    m_files_transfert_ttl[mid].Add(tpid);
            }

            lock (m_pending_send)
            {
                // A content id keeps the first message id it was sent under, so a later send of
                // the same content is not what UnregisterSendMessage will unregister.
                if (!m_pending_send.ContainsKey(cid))
                    m_pending_send.Add(cid, mid);
            }

            // Sets the thread's message header before handing the message to the channel.
            ThreadMessageHeader.SetHeader(mid, tgid, Data.PeerId, Guid.Empty);
            m_ftc.Send(hd, wrapper);
        }

        /// <summary>
        /// Copies both callback collections into one array under the m_callback_list lock, then
        /// searches outside it. The first callback whose ContentId matches supplies the message id;
        /// Guid.Empty means none was found.
        /// </summary>
        public Guid IsFileRegistered(Guid fid)
        {
            Guid ret = Guid.Empty;

            IFileTransferCallback[] list;

            lock (m_callback_list)
            {
                list = new IFileTransferCallback[m_callback_list.Count + m_torrent_callback.Count];
                m_callback_list.Values.CopyTo(list, 0);
                m_torrent_callback.Values.CopyTo(list, m_callback_list.Count);
            }

            foreach (IFileTransferCallback ft in list)
                if (ft.ContentId == fid)
                    return ft.MessageId;

            return ret;
        }

        public bool IsReceivingFile(Guid mid)
        {
            return m_ftc.IsReceivingFile(mid);
            }

        public bool IsSendingFile(Guid mid)
        {
            return m_ftc.IsSendingFile(mid);
        }

        /// <summary>
        /// Removing a registration wakes the guard, so it recounts its download budget without
        /// waiting out the 5 second pause.
        /// </summary>
        public void CancelRegistration(Guid mid)
        {
            lock (m_callback_list)
            {
                if (m_callback_list.ContainsKey(mid))
                    {
                    m_callback_list.Remove(mid);
                    WakeUpGuard();
                }
            }
        }

        /// <summary>
        /// A message id that is already registered is only logged. Otherwise the callback is added
        /// in both other branches, even when the content already exists in the database. The key is
        /// checked again under the lock, and the pulse releases a guard idling in Monitor.Wait.
        /// </summary>
        public void RegisterForFileCompleted(Guid mid, Guid fid, IFileTransferCallback cb)
        {
            Assert.Argument(cb, "cb");
            AssertState();


            if (m_callback_list.ContainsKey(mid))
            {
                System.Console.Out.WriteLine("\t\t > [{0}] File Transfert '{1}' already registered", mid, fid);
            }
            else if (IsAlreadyReceived(fid))
            {
                System.Console.Out.WriteLine("\t\t > [{0}] File Already received '{1}'", mid, fid);
                lock (m_callback_list)
                {
                    if (!m_callback_list.ContainsKey(mid))
                    {
                        m_callback_list.Add(mid, cb);
                        Monitor.Pulse(m_callback_list);
                    }
                }
            }
            else
            {
                System.Console.Out.WriteLine("\t\t > Register File Transfert on message [{0}]", mid);
                lock (m_callback_list)
                {
                    if (!m_callback_list.ContainsKey(mid))
                    {
                        m_callback_list.Add(mid, cb);
                        Monitor.Pulse(m_callback_list);
                        System.Console.Out.WriteLine("\t\t > Register File Transfert on message [{0}] continue", mid);
                    }
                }
            }
        }

        /// <summary>
        /// Event executed when a piece of file is written.
        /// </summary>
        public event FileTransfertVariationHandler FileFragmentWritten;
        #endregion

        /// <summary>
        /// Failed piece hashes are ignored. When the torrent reaches 100 percent the callback is
        /// told once, then removed and unsubscribed, so later hashes cannot repeat the notice.
        /// </summary>
        void tm_PieceHashed(object sender, PieceHashedEventArgs e)
        {
            if (!e.HashPassed)
                return;

            #region Notify file completed to caller
            TorrentManager tm = (TorrentManager)sender;
            IFileTransferCallback cb;

            lock (m_torrent_callback)
            {
                if (m_torrent_callback.ContainsKey(tm))
                {
                    cb = m_torrent_callback[tm];
                    if ((cb != null) && (tm.Progress == 100.0))
                    {
                        cb.FileTransferCompleted(cb.MessageId);
                        m_torrent_callback.Remove(tm);
                        tm.PieceHashed -= tm_PieceHashed;
                    }
                }
            }
            #endregion
       }

       /// <summary>
       /// Both the callback list and the wrapper are locked; the inner lock on m_callback_list
       /// re-enters the same monitor. A callback that asks for the stream, when the wrapper has
       /// one, gets the open stream; otherwise only the message id. CancelRegistration then drops
       /// the entry and wakes the guard.
       /// </summary>
       public void NotifyFileCompleted(Guid mid, MFileWrapper msg)
        {
            if (msg == null)
                return;

            lock (m_callback_list)
            lock (msg)
            {
                Stream file = msg.InnerStream;
                AssertState();

                IFileTransferCallback cb;
                bool ok;

                lock (m_callback_list)
                    ok = m_callback_list.TryGetValue(mid, out cb);

                if (!ok)
                {
                    System.Console.Error.WriteLine(" !!!!![{0}]!!!!! Missing registration for file", mid);
                    return;
                }

                if (cb.GiveFileOpenInStream && file != null)
                    cb.FileTransferCompleted(mid, file);
                else
                    cb.FileTransferCompleted(mid);

                CancelRegistration(mid);
            }
        }

        /// <summary>
        /// Fragment progress is forwarded only when the sender is an MFileWrapper, someone listens
        /// to FileFragmentWritten and the wrapper's id is registered, and it is reported under the
        /// callback's document and content ids.
        /// </summary>
        void NotifyFragmentWritten(object sender, FragmentWrittenArgs args)
        {
            FragmentWrittenArgs e = args;
            MFileWrapper w = sender as MFileWrapper;

            if (w != null && FileFragmentWritten != null && e != null)
            {
                IFileTransferCallback msg;
                bool ok;

                lock (m_callback_list)
                    ok = m_callback_list.TryGetValue(w.Id, out msg);

                if (ok)
                {
                    FileFragmentWritten(msg.DocumentId, msg.ContentId, e.Pct);
                }
            }
        }

        /// <summary>
        /// Cancel the file transfert message for a specific <see cref="Guid"/>.
        /// </summary>
        /// <param name="mid">The useless <see cref="Guid"/>.</param>
        public void CancelFileTransfert(Guid mid)
        {
            // An empty message id is ignored. Otherwise the receive registration is dropped and
            // the channel cancels any send of that message.
            AssertState();

                    if (mid == Guid.Empty)
                        return;

            CancelRegistration(mid);
                    m_ftc.CancelSend(mid);

            Trace.WriteLineIf(Data.DebugMode, String.Format("FileTransfertManager: File transfert canceled (message : \"{0}\")", mid));
        }

        /// <summary>
        /// The registered callback is told of the failure before its registration is removed;
        /// unregistered ids are ignored.
        /// </summary>
        private void NotifyFileFailed(Guid mid)
        {
            #region Notify failed transfer to registered callback
            AssertState();

            if (m_callback_list.ContainsKey(mid))
            {
                m_callback_list[mid].FileTransferFailed(mid);
                CancelRegistration(mid);
            }
            #endregion
        }

        /// <summary>
        /// Determine if a file has already been received in the 
        /// </summary>
        public bool IsAlreadyReceived(Guid did)
        {
            AssertState();

            // Existence in the database is what counts as already received; the first argument is
            // passed as null.
            return DbManager.ExistsContent(null, did);
        }

        /// <summary>
        /// Each pass starts the budget at MaxMCDownload, takes one off for each registered file
        /// being received, and takes one off for each file it asks for again. Example: a budget of
        /// 3 with two files arriving leaves 1, so one waiting file is asked for and the rest wait
        /// for a later pass.
        /// </summary>
        private void GuardWaitingFileTransfer()
        {
            int n;
            int up_to_send;

            #region Max retry
            // Number of asks without any data arriving before a transfer is given up.
            const int max_retry = 5;
            #endregion

            int[] frgs;
            List<Guid> to_remove = new List<Guid>();

            while (isRunning)
            {
                try
                {

                    n = 0;
                    up_to_send = MaxMCDownload; //start again each time

                    #region MC file transfer
                    lock (m_callback_list)
                    {
                        Guid to_ask;

                        #region Check files in transfert
                        foreach (Guid key in m_callback_list.Keys)
                        {
                            to_ask = key;

                            if (IsReceivingFile(to_ask))
                                up_to_send--;
                        }
                        #endregion
                        IFileTransferCallback item;

                        #region Check waiting files
                        // Iterates a copy of the keys, because NotifyFileCompleted removes entries
                        // from m_callback_list during the loop.
                        foreach (Guid key in new List<Guid>(m_callback_list.Keys))
                        {
                            if (up_to_send <= 0)
                            {
                                Console.Out.WriteLine(" > Max re-ask file reach");
                                break;
                            }

                            to_ask = key;
                            item = m_callback_list[to_ask];
                            n++;

                            // Data arriving proves the link works, so the retry count starts again
                            // from zero.
                            if (IsReceivingFile(to_ask)) //si on est en train de recevoir le pdf
                            {
                                Console.Out.WriteLine("\n\t Is receiving file [{0}]", to_ask);
                                item.NbRetry = 0; //on reinitialise car c'est signe que la com est OK
                                continue;
                            }

                            // Marked here but removed after the loop, since the dictionary cannot
                            // change while the loop still reads it.
                            if (item.NbRetry >= max_retry) //si on n'est pas en train de le recvoir et qu'on a atteint le nb max d'essais
                            {
                                to_remove.Add(to_ask); // on marque pour supprimer
                                continue; //we have already asked and no response since a moment
                            }

                            // A null result means nothing has been received and no transfer is
                            // paused; an empty array means every fragment is present; otherwise it
                            // lists the missing fragments.
                            frgs = m_ftc.IsTranferPaused(to_ask);

                            if (frgs == null) //on a rien reçu sur MC et on ne reçoit rien sur TCP
                            {
                                Console.Out.WriteLine("\n????????????\n\t Ask for waiting file [{0}] (retry={1})\n????????????\n", to_ask, item.NbRetry);
                                FileTransferWaitingInvoke(item.GroupId, Guid.Empty, to_ask, item.DataId, null);
                                item.NbRetry++;
                                up_to_send--;
                            }
                            else
                            {
                                if (frgs.Length == 0) // si on a tout reçu, on enleve du gestionnaire
                                {
                                    // When the channel no longer holds the message, a header is
                                    // rebuilt from the callback's peer and group ids so
                                    // FindOrCreateMessage can supply a wrapper for the completion
                                    // notice.
                                    MFileWrapper wrapper = m_ftc.FindMessage(to_ask) as MFileWrapper;
                                    if (wrapper == null)
                                    {
                                        Console.Out.WriteLine("*** [{0}] > File '{1}' Message not found > try to recreate it", to_ask, item.ContentId);
                                        MessageHeader hd;
                                        hd = new MessageHeader(to_ask, (byte)TopLevelMessageType.MFile, item.PeerId, item.GroupId, Data.PeerId, (CausalEventType)((byte)HeadLevelMessageType.MFile << 16 | (byte)FileTransferStreamingType.FileFragment));
                                        wrapper = m_ftc.FindOrCreateMessage(hd) as MFileWrapper;
                                    }

                                    NotifyFileCompleted(to_ask, wrapper);
                                }
                                else
                                {
                                    Console.Out.WriteLine("\n\t Ask for {2} fragments in waiting file [{0}] (retry={1})\n", to_ask, item.NbRetry, frgs.Length);
                                    FileTransferWaitingInvoke(item.GroupId, Guid.Empty, to_ask, item.DataId, frgs);
                                    item.NbRetry++;
                                    up_to_send--;
                                }
                            }
                        }
                        #endregion

                        #region Remove Message obsolete...
                        // Each dead transfer is unregistered first, then reported through
                        // FileTransferFailed with the callback read before removal.
                        foreach (Guid mid in to_remove)
                        {
                            Console.Out.WriteLine("\n\t\t Dead File Transfert of {0}\n", mid);
                            if (!m_callback_list.TryGetValue(mid, out item))
                            {
                                Trace.WriteLineIf(Data.DebugMode, "- dead_ft -");
                                continue;
                            }
                            CancelRegistration(mid);
                            if (FileTransferFailed != null)
                                FileTransferFailed(item.MessageId, item);
                        }
                        to_remove.Clear();
                        #endregion
                    }
                    #endregion

                    #region Torrent file transfer (shouldn't take priority over multicast file transfer)
                    // Torrents are handled after the multicast files. An unfinished torrent with
                    // no available peers triggers a waiting request with an empty fragment array;
                    // a finished one is completed through tm_PieceHashed with a synthetic
                    // passed-hash argument.
                    lock (m_torrent_callback)
                    {
                        TorrentManager tm;

                        #region Check waiting files (torrent)
                        foreach (TorrentManager key in m_torrent_callback.Keys)
                        {
                            tm = key;
                            if (tm.Progress < 100)
                            {
                                if (tm.Peers.Available <= 0) //ok no peer
                                {
                                    // dispatch request in order to get missing piece of torrent file
                                    IFileTransferCallback ft = m_torrent_callback[tm];
                                    FileTransferWaitingInvoke(ft.GroupId, ft.PeerId, ft.DataId, ft.ContentId, new int[] { });
                                    n++;
                                }
                                else
                                    Console.Out.WriteLine(" > Don't ask for torrent '{0}' because {1} peers are available", m_torrent_callback[tm].ContentId, tm.Peers.Available);
                            }
                            else
                            {
                                tm_PieceHashed(tm, new PieceHashedEventArgs(0, true));
                            }
                        }
                        #endregion
                    }
                    #endregion

                    lock (m_callback_list)
                    {
                        // Nothing was asked and nothing is being received exactly when n is 0 and
                        // the budget is untouched.
                        if (n == 0 && up_to_send == MaxMCDownload)
                            Console.Out.WriteLine("\n\t\t No more File Transfer are waiting => Guard Sleep\n");
                        else
                            Console.Out.WriteLine("\n\t\t {0} Files Transfer are waiting \n", m_callback_list.Count);

                        // Only in that idle case does the guard block, until
                        // RegisterForFileCompleted or Dispose pulses m_callback_list. Monitor.Wait
                        // gives up the lock while it waits.
                        if (n == 0 && up_to_send == MaxMCDownload && isRunning)
                        {
                            Monitor.Wait(m_callback_list);
                            // Setting the event here makes the WaitOne below return at once, so a
                            // pass runs right after the wake-up.
                            WakeUpGuard();
                            if (!isRunning)
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Ça sert à rien d'arrêter le checkguard juste parce qu'il y a une exception!! on veut quand même essayer ;-)
                    Console.Out.WriteLine("{0} in FileTranfer Guard: {1}\n\t{2}", ex.GetType().FullName, ex.Message, ex.StackTrace);
                }

                // Between passes the guard sleeps up to WAIT_TIME_BEFORE_DOWNLOAD milliseconds; a
                // WakeUpGuard call ends the sleep early.
                if (!are.WaitOne(WAIT_TIME_BEFORE_DOWNLOAD, false))
                    Console.Out.WriteLine("  >  > WaitOne false");
                else
                    Console.Out.WriteLine("  >  > WakeUp of File Transfer manager !!");
            }
        }

        internal void WakeUpGuard()
        {
            are.Set();
        }
    }
    #endregion

    #region Singleton
    /// <summary>
    /// Thread safe singleton of <see cref="IFileTransferService"/>.
    /// </summary>
    public sealed class FileTransferServiceSingleton
    {
        /// <summary>
        /// Uniqueness of <see cref="IFileTransferService"/>.
        /// </summary>
        private static FileTransferManager m_instance;

        /// <summary>
        /// The lock on the type makes creation happen once; later calls return the existing manager
        /// and ignore their arguments.
        /// </summary>
        public static IFileTransferService Init(INetworkChannel nc, DirectoryInfo dir)
        {
            lock (typeof(FileTransferServiceSingleton))
            {
                if (m_instance == null)
                    m_instance = new FileTransferManager(nc, dir);
            }

            return m_instance;
        }

        /// <summary>
        /// Retreive a valid and prepared <see cref="IFileTransferService"/>.
        /// </summary>
        /// <returns>An <see cref="IFileTransferService"/>.</returns>
        public static IFileTransferService Get()
        {
            // Get asserts on m_instance before returning it, so Init is expected to have run
            // first.
            Assert.IsValid(m_instance);
            return m_instance;
        }
    }
    #endregion
}
