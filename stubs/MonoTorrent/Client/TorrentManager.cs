// Stand-in for MonoTorrent.Client.TorrentManager (a private MonoTorrent fork no registry serves): one
// torrent's state in the engine — its file on disk, the pieces held (hash-checked), its peers, its
// tracker and speed monitor.
using System;
using System.Collections.Generic;
using System.IO;
using MonoTorrent.Client.Managers;
using MonoTorrent.Common;

namespace MonoTorrent.Client.Managers
{
    public interface ITorrentManager
    {
        Torrent Torrent { get; }
        TorrentSettings Settings { get; }
        TorrentState State { get; }
        BitField Bitfield { get; }
        PeerManager Peers { get; }
        PieceManager PieceManager { get; }
        ConnectionMonitor Monitor { get; }
        double Progress { get; }
    }
}

namespace MonoTorrent.Client
{
    public enum TorrentState { Stopped, Paused, Downloading, Seeding, Hashing }

    public class PieceHashedEventArgs : EventArgs
    {
        public PieceHashedEventArgs(int pieceIndex, bool hashPassed)
        {
            PieceIndex = pieceIndex;
            HashPassed = hashPassed;
        }

        public int PieceIndex { get; private set; }
        public bool HashPassed { get; private set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int stepCount) { StepCount = stepCount; }

        /// <summary>Percent points done since the last report.</summary>
        public int StepCount { get; private set; }
    }

    public class PieceManager
    {
        private readonly TorrentManager manager;

        internal PieceManager(TorrentManager manager) { this.manager = manager; }

        public BitField MyBitField { get { return manager.Bitfield; } }
    }

    /// <summary>Transfer speeds (bytes/s over the last engine tick) and the download progress in percent points.</summary>
    public class ConnectionMonitor
    {
        private long lastDown, lastUp;
        private DateTime lastTick = DateTime.Now;

        public event EventHandler<ProgressEventArgs> Progress;

        public double DownloadSpeed { get; private set; }
        public double UploadSpeed { get; private set; }
        public long DataBytesDownloaded { get; internal set; }
        public long DataBytesUploaded { get; internal set; }

        internal void Tick()
        {
            double s = (DateTime.Now - lastTick).TotalSeconds;
            if (s <= 0) return;
            DownloadSpeed = (DataBytesDownloaded - lastDown) / s;
            UploadSpeed = (DataBytesUploaded - lastUp) / s;
            lastDown = DataBytesDownloaded;
            lastUp = DataBytesUploaded;
            lastTick = DateTime.Now;
        }

        internal void RaiseProgress(object sender, int steps)
        {
            if (Progress != null && steps > 0) Progress(sender, new ProgressEventArgs(steps));
        }
    }

    /// <summary>A torrent's peers: those known (available) and those linked (connected).</summary>
    public class PeerManager
    {
        private readonly List<PeerConnectionID> available = new List<PeerConnectionID>();
        private readonly List<PeerConnectionID> connected = new List<PeerConnectionID>();

        public List<PeerConnectionID> AvailablePeers { get { lock (this) return new List<PeerConnectionID>(available); } }
        public List<PeerConnectionID> ConnectedPeers { get { lock (this) return new List<PeerConnectionID>(connected); } }

        public int Available { get { lock (this) return available.Count; } }

        public int Seeds()
        {
            lock (this) { int n = 0; foreach (PeerConnectionID id in connected) if (id.Peer.IsSeeder) n++; return n; }
        }

        public int Leechs()
        {
            lock (this) { int n = 0; foreach (PeerConnectionID id in connected) if (!id.Peer.IsSeeder) n++; return n; }
        }

        public PeerConnectionID GetPeer(Guid peerId)
        {
            lock (this)
            {
                foreach (PeerConnectionID id in connected) if (id.PeerId == peerId) return id;
                foreach (PeerConnectionID id in available) if (id.PeerId == peerId) return id;
                return null;
            }
        }

        public bool ExistsPeer(Guid peerId) { return GetPeer(peerId) != null; }

        /// <summary>Adds a peer to be connected; false when that peer (or link) is already known.</summary>
        internal bool AddAvailable(PeerConnectionID id)
        {
            lock (this)
            {
                if (available.Contains(id) || connected.Contains(id)) return false;
                if (id.PeerId != Guid.Empty && GetPeer(id.PeerId) != null) return false;
                available.Add(id);
                return true;
            }
        }

        internal void MoveToConnected(PeerConnectionID id)
        {
            lock (this)
            {
                available.Remove(id);
                if (!connected.Contains(id)) connected.Add(id);
            }
        }

        public PeerConnectionID GetAndRemovePeer(PeerConnectionID id, PeerType type)
        {
            lock (this)
            {
                bool found = type == PeerType.Available ? available.Remove(id) : connected.Remove(id);
                if (!found) found = available.Remove(id) | connected.Remove(id);
                return found ? id : null;
            }
        }

        internal void Clear()
        {
            lock (this) { available.Clear(); connected.Clear(); }
        }
    }

    /// <summary>Announces a torrent to the peers that share it; the engine calls it on start, stop, completion and periodically.</summary>
    public abstract class TrackerManager
    {
        protected TrackerManager(TorrentManager manager) { Manager = manager; }

        public TorrentManager Manager { get; private set; }

        public abstract void Announce(TorrentEvent e);
        public abstract void Scrape();
    }

    public class TorrentManager : ITorrentManager
    {
        private readonly object fileLock = new object();
        private Torrent torrent;
        private BitField bitfield;
        private bool hashedOnce;

        public event EventHandler<PieceHashedEventArgs> PieceHashed;
        /// <summary>Raised once every piece is held and checked.</summary>
        public event EventHandler TorrentCompleted;

        public TorrentManager(Torrent torrent, string savePath, TorrentSettings settings)
        {
            this.torrent = torrent;
            SavePath = savePath;
            Settings = settings ?? TorrentSettings.DefaultSettings();
            Peers = new PeerManager();
            Monitor = new ConnectionMonitor();
            PieceManager = new PieceManager(this);
            State = TorrentState.Stopped;
            LoadFromTorrent();
        }

        public Torrent Torrent { get { return torrent; } protected set { torrent = value; } }
        public TorrentSettings Settings { get; private set; }
        public TorrentState State { get; internal set; }
        public BitField Bitfield { get { return bitfield; } }
        public PeerManager Peers { get; private set; }
        public PieceManager PieceManager { get; private set; }
        public ConnectionMonitor Monitor { get; private set; }
        public TrackerManager TrackerManager { get; protected set; }
        public string SavePath { get; private set; }
        public ClientEngine Engine { get; internal set; }

        /// <summary>The file the torrent's content is kept in.</summary>
        public virtual string FilePath { get { return Path.Combine(SavePath, torrent.Name); } }

        public double Progress { get { return bitfield.PercentComplete; } }
        public bool IsComplete { get { return bitfield.Length > 0 && bitfield.AllTrue; } }

        /// <summary>Links currently asking us for pieces.</summary>
        public int UploadingTo
        {
            get { int n = 0; foreach (PeerConnectionID id in Peers.ConnectedPeers) if (!id.Peer.IsSeeder) n++; return n; }
        }

        /// <summary>Sizes the piece bitfield from the torrent (after its size or piece length changed).</summary>
        public void LoadFromTorrent()
        {
            bitfield = new BitField(torrent.PieceCount);
            hashedOnce = false;
        }

        /// <summary>Adds a peer to connect to; returns how many were added (0 when already known).</summary>
        public int AddPeers(PeerConnectionID id)
        {
            if (id == null) return 0;
            id.TorrentManager = this;
            return Peers.AddAvailable(id) ? 1 : 0;
        }

        /// <summary>
        /// Checks every piece of the file on disk against its hash (skipped when fast resume may trust the
        /// last check). A torrent without piece hashes whose whole file is on disk takes them from the file.
        /// </summary>
        internal void HashCheck()
        {
            if (hashedOnce && Settings.FastResumeEnabled) return;
            TorrentState before = State;
            State = TorrentState.Hashing;
            if (!torrent.HasPieceHashes && File.Exists(FilePath) && new FileInfo(FilePath).Length == torrent.Size)
                torrent.ComputePieceHashes(FilePath);
            for (int i = 0; i < torrent.PieceCount; i++)
            {
                byte[] data = ReadPiece(i);
                bitfield[i] = data != null && torrent.IsValidPiece(i, data, 0, data.Length);
            }
            hashedOnce = true;
            if (State == TorrentState.Hashing) State = before;
        }

        internal byte[] ReadPiece(int index)
        {
            lock (fileLock)
            {
                if (!File.Exists(FilePath)) return null;
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    long start = (long)index * torrent.PieceLength;
                    int size = torrent.PieceSize(index);
                    if (fs.Length < start + size) return null;
                    byte[] b = new byte[size];
                    fs.Position = start;
                    int read = 0, r;
                    while (read < size && (r = fs.Read(b, read, size - read)) > 0) read += r;
                    return read == size ? b : null;
                }
            }
        }

        /// <summary>Checks a received piece against its hash; a good one is written and marked held.</summary>
        internal bool ReceivePiece(int index, byte[] data)
        {
            bool passed = data.Length == torrent.PieceSize(index) && torrent.IsValidPiece(index, data, 0, data.Length);
            if (passed)
            {
                int before = (int)Progress;
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
                    using (FileStream fs = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        fs.Position = (long)index * torrent.PieceLength;
                        fs.Write(data, 0, data.Length);
                    }
                }
                bitfield[index] = true;
                Monitor.DataBytesDownloaded += data.Length;
                Monitor.RaiseProgress(this, (int)Progress - before);
            }
            if (PieceHashed != null) PieceHashed(this, new PieceHashedEventArgs(index, passed));
            if (passed && IsComplete)
            {
                State = TorrentState.Seeding;
                if (TrackerManager != null) TrackerManager.Announce(TorrentEvent.Completed);
                if (TorrentCompleted != null) TorrentCompleted(this, EventArgs.Empty);
            }
            return passed;
        }

        public override string ToString() { return torrent.Name; }
    }
}

namespace MonoTorrent.Common
{
    public enum TorrentEvent { None, Started, Stopped, Completed }
}
