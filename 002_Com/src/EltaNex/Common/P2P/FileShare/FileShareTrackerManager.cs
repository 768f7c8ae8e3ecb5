using System;
using System.Collections.Generic;
using System.Text;

using MonoTorrent.BEncoding;
using MonoTorrent.Client;
using MonoTorrent.Common;

namespace Com.EltaNex.Common.P2P
{
    /// <summary>
    /// The tracker of a shared content: no tracker server, the announce travels as a P2P message to
    /// the content's group (or to one peer) and says where we listen, which torrent, how much we still
    /// lack, and the content's properties. The scrape asks the group who holds the content.
    /// </summary>
    public class FileShareTrackerManager : TrackerManager
    {
        private const string PROPS = "props";

        private readonly UniCastTransferManager m_uft;

        public FileShareTrackerManager(FileShareManager manager, UniCastTransferManager uft)
            : base(manager)
        {
            m_uft = uft;
        }

        private FileShareManager FileShare
        {
            get { return (FileShareManager)Manager; }
        }

        public override void Announce(TorrentEvent e)
        {
            FileShareManager man = FileShare;
            if (e == TorrentEvent.None)
                man.CheckLeechers();
            m_uft.Announce(man.SETorrent.GroupId, man.SETorrent.ContentId, GetAnnounce(e));
        }

        public void AnnounceToPeer(TorrentEvent e, Guid pid)
        {
            m_uft.AnnounceToPeer(pid, FileShare.SETorrent.ContentId, GetAnnounce(e));
        }

        public override void Scrape()
        {
            SETorrent t = FileShare.SETorrent;
            m_uft.Scrape(t.GroupId, t.ContentId, "info_hash=" + Convert.ToBase64String(t.InfoHash));
        }

        /// <summary>The bencoded announce: info_hash (base64), port, size, piecesize, left, event, props.</summary>
        private byte[] GetAnnounce(TorrentEvent e)
        {
            FileShareManager man = FileShare;
            SETorrent t = man.SETorrent;

            long left = 0;
            for (int i = 0; i < t.PieceCount; i++)
                if (!man.Bitfield[i])
                    left += t.PieceSize(i);

            BEncodedDictionary d = new BEncodedDictionary();
            d.Add(new BEncodedString("info_hash"), new BEncodedString(Convert.ToBase64String(t.InfoHash)));
            d.Add(new BEncodedString("port"), new BEncodedNumber(man.Engine != null ? man.Engine.Settings.ListenPort : 0));
            d.Add(new BEncodedString("size"), new BEncodedNumber(t.Size));
            d.Add(new BEncodedString("piecesize"), new BEncodedNumber(t.PieceLength));
            d.Add(new BEncodedString("left"), new BEncodedNumber(left));
            if (e != TorrentEvent.None || man.Stopping)
                d.Add(new BEncodedString("event"), new BEncodedString((man.Stopping ? TorrentEvent.Stopped : e).ToString().ToLower()));

            BEncodedDictionary p = new BEncodedDictionary();
            if (t.Properties != null)
                foreach (KeyValuePair<String, Object> kv in t.Properties)
                    p.Add(new BEncodedString(kv.Key), SETorrent.ToBEncoded(kv.Value));
            d.Add(new BEncodedString(PROPS), p);

            return d.Encode();
        }

        /// <summary>
        /// The content properties an announce carries (numbers as long, the rest as text); empty when
        /// it carries none, null when they cannot be read.
        /// </summary>
        public static Dictionary<String, Object> GetPropertiesFromAnnonce(BEncodedDictionary d)
        {
            if (d == null)
                return null;

            IBEncodedValue v;
            if (!d.TryGetValue(new BEncodedString(PROPS), out v))
                return new Dictionary<String, Object>();

            BEncodedDictionary p = v as BEncodedDictionary;
            if (p == null)
                return null;

            Dictionary<String, Object> props = new Dictionary<String, Object>();
            foreach (KeyValuePair<BEncodedString, IBEncodedValue> kv in p)
            {
                if (kv.Value is BEncodedNumber)
                    props[kv.Key.Text] = ((BEncodedNumber)kv.Value).Number;
                else if (kv.Value is BEncodedString)
                    props[kv.Key.Text] = ((BEncodedString)kv.Value).Text;
                else
                    return null;
            }
            return props;
        }
    }

    /// <summary>Gives every new file share its group tracker.</summary>
    public class FileShareTrackerManagerCreator
    {
        private readonly UniCastTransferManager m_uft;

        public FileShareTrackerManagerCreator(UniCastTransferManager uft)
        {
            m_uft = uft;
        }

        public TrackerManager Create(FileShareManager manager)
        {
            return new FileShareTrackerManager(manager, m_uft);
        }
    }
}
