using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Com.EltaNex.Common.Global;

using MonoTorrent.Client;
using MonoTorrent.Client.Managers;
using MonoTorrent.Common;

namespace Com.EltaNex.Common.P2P
{
    /// <summary>
    /// The engine sharing the group contents: one FileShareManager a content, content files
    /// "&lt;content id&gt;.ct" in the save path. Links are keyed with the dialling peer's info hash (SKEY):
    /// only peers registered for synchronization (RegisterPossibleSKey) are let in.
    /// </summary>
    public class FileShareEngine : ClientEngine
    {
        private readonly Dictionary<Guid, byte[]> m_skeys = new Dictionary<Guid, byte[]>();
        private Guid m_local = Guid.Empty;

        public event EventHandler FileShareRemoved;
        /// <summary>Raised with the FileShareManager whose download completed.</summary>
        public event EventHandler DownloadComplete;
        /// <summary>Raised when a share without tracker is started; Cancel keeps it stopped.</summary>
        public event EventHandler<CancelEventArgs> TorrentNotTracked;

        public FileShareEngine(EngineSettings settings)
            : base(settings)
        {
        }

        /// <summary>Listens on the settings' port for the peer <paramref name="pid"/> (ourselves).</summary>
        public void StartListening(Guid pid)
        {
            m_local = pid;
            StartListening(Settings.ListenPort);
        }

        public void RegisterPossibleSKey(Guid pid, byte[] skey)
        {
            lock (m_skeys)
                m_skeys[pid] = skey;
        }

        public void UnRegisterPossibleSKey(Guid pid)
        {
            lock (m_skeys)
                m_skeys.Remove(pid);
        }

        protected override bool AcceptSKey(byte[] skey)
        {
            lock (m_skeys)
                foreach (byte[] k in m_skeys.Values)
                    if (ToolBox.ByteArrayHelper.AreEquals(k, skey))
                        return true;
            return false;
        }

        /// <summary>
        /// An incoming link to a share: its peer is the one its key names, once, never ourselves. When
        /// both sides dial each other at once, the peer with the smaller id keeps its own link.
        /// </summary>
        protected override bool AcceptIncomingPeer(TorrentManager manager, PeerConnectionID id)
        {
            FileShareManager man = manager as FileShareManager;
            if (man == null || man.Stopping)
                return false;

            if (id.PeerId == Guid.Empty && id.Peer.EncryptionKey != null)
                id.PeerId = PeerConnection.GetPeerId(id.Peer.EncryptionKey);

            if (id.PeerId == Guid.Empty || id.PeerId == m_local)
                return false;

            PeerConnectionID mine = manager.Peers.GetPeer(id.PeerId);
            if (mine != null)
            {
                if (manager.Peers.ConnectedPeers.Contains(mine) || m_local.CompareTo(id.PeerId) < 0)
                    return false;
                ConnectionManager.CleanupSocket(mine, true, "crossed links");
            }

            return base.AcceptIncomingPeer(manager, id);
        }

        /// <summary>
        /// The share of a content (the one already registered, or a new one). A content whose file is
        /// whole on disk is hashed at once, so the share is complete before it starts.
        /// </summary>
        public FileShareManager LoadFileShare(Guid gid, Guid did, Guid cid, int pieceSize, long size, TorrentSettings settings, Dictionary<String, Object> props)
        {
            foreach (ITorrentManager m in Torrents)
            {
                FileShareManager fsm = m as FileShareManager;
                if (fsm != null && fsm.SETorrent.ContentId == cid)
                    return fsm;
            }

            FileShareManager man = FileShareManagerFactory.Create(new SETorrent(gid, did, cid, size, pieceSize, props), Settings.SavePath, settings);
            man.TorrentCompleted += man_TorrentCompleted;
            Register(man);
            man.HashCheck();
            return man;
        }

        public override bool Start(ITorrentManager torrent)
        {
            FileShareManager man = torrent as FileShareManager;
            if (man != null)
            {
                if (man.TrackerManager == null && TorrentNotTracked != null)
                {
                    CancelEventArgs cea = new CancelEventArgs();
                    TorrentNotTracked(man, cea);
                    if (cea.Cancel)
                        return false;
                }
                man.Stopping = false;
            }
            return base.Start(torrent);
        }

        public override void Remove(ITorrentManager torrent)
        {
            base.Remove(torrent);
            if (torrent is FileShareManager)
            {
                ((FileShareManager)torrent).TorrentCompleted -= man_TorrentCompleted;
                if (FileShareRemoved != null)
                    FileShareRemoved(torrent, EventArgs.Empty);
            }
        }

        /// <summary>The share will stop: it takes no new peer and announces itself stopped.</summary>
        public void PrepareAsyncStop(ITorrentManager tm)
        {
            FileShareManager man = tm as FileShareManager;
            if (man == null)
                return;
            man.Stopping = true;
            if (man.TrackerManager != null)
                man.TrackerManager.Announce(TorrentEvent.Stopped);
        }

        /// <summary>A peer came online: the running shares of its groups are announced to it.</summary>
        public void PeerOnline(Guid pid)
        {
            foreach (ITorrentManager m in Torrents)
            {
                FileShareManager man = m as FileShareManager;
                if (man == null || man.State == TorrentState.Stopped || man.Stopping)
                    continue;
                if (PeerMonitor.IsMemberOfGroup(pid, man.SETorrent.GroupId) && man.TrackerManager is FileShareTrackerManager)
                    ((FileShareTrackerManager)man.TrackerManager).AnnounceToPeer(TorrentEvent.None, pid);
            }
        }

        /// <summary>Drops a content found invalid: its share is removed and its file deleted.</summary>
        public void RemoveFileShareContent(Guid gid, Guid did, Guid cid)
        {
            foreach (ITorrentManager m in Torrents)
            {
                FileShareManager man = m as FileShareManager;
                if (man != null && man.SETorrent.ContentId == cid)
                    Remove(man);
            }

            string path = Path.Combine(Settings.SavePath, cid + ".ct");
            if (File.Exists(path))
                File.Delete(path);
        }

        private void man_TorrentCompleted(object sender, EventArgs e)
        {
            if (DownloadComplete != null)
                DownloadComplete(sender, e);
        }
    }

    /// <summary>The process's one file-share engine.</summary>
    public static class BTServiceSingleton
    {
        private static readonly object s_lock = new object();
        private static FileShareEngine s_engine;

        /// <summary>Creates the engine with <paramref name="settings"/>, or gives it those settings if it exists.</summary>
        public static FileShareEngine Init(EngineSettings settings)
        {
            lock (s_lock)
            {
                if (s_engine == null)
                    s_engine = new FileShareEngine(settings);
                else
                    s_engine.Settings.UpdateWith(settings);
                return s_engine;
            }
        }
    }
}
