using System;
using System.Collections.Generic;

using MonoTorrent.Client;

namespace Com.EltaNex.Common.P2P
{
    /// <summary>
    /// The torrent of one shared content: downloaded from, or seeded to, the group members that hold it.
    /// </summary>
    public class FileShareManager : TorrentManager
    {
        private int m_no_leecher_sent = 0;

        /// <summary>Raised on each re-announce of a complete content while no member downloads it.</summary>
        public event EventHandler NoMoreLeecher;

        internal FileShareManager(SETorrent torrent, string savePath, TorrentSettings settings)
            : base(torrent, savePath, settings)
        {
        }

        public SETorrent SETorrent
        {
            get { return (SETorrent)Torrent; }
        }

        /// <summary>How many times NoMoreLeecher was raised since a member last downloaded.</summary>
        public int NoMoreLeecherSent
        {
            get { return m_no_leecher_sent; }
        }

        /// <summary>Set once the share is about to stop: no new peer is taken.</summary>
        internal bool Stopping { get; set; }

        internal void SetTracker(TrackerManager tracker)
        {
            TrackerManager = tracker;
        }

        public void Stop()
        {
            if (Engine != null)
                Engine.Stop(this);
        }

        /// <summary>Called on every announce: counts announces of a seeded content nobody downloads.</summary>
        internal void CheckLeechers()
        {
            if (State != TorrentState.Seeding)
                return;

            if (Peers.Leechs() > 0)
            {
                m_no_leecher_sent = 0;
                return;
            }

            m_no_leecher_sent++;
            if (NoMoreLeecher != null)
                NoMoreLeecher(this, EventArgs.Empty);
        }
    }

    /// <summary>Makes the managers of shared contents, each with the tracker the registered creator gives it.</summary>
    public static class FileShareManagerFactory
    {
        private static FileShareTrackerManagerCreator s_creator;

        public static void RegisterCreator(FileShareTrackerManagerCreator creator)
        {
            s_creator = creator;
        }

        internal static FileShareManager Create(SETorrent torrent, string savePath, TorrentSettings settings)
        {
            FileShareManager man = new FileShareManager(torrent, savePath, settings);
            if (s_creator != null)
                man.SetTracker(s_creator.Create(man));
            return man;
        }
    }
}
