/*
 * Records one check-out: which peer took which release, and when. The constructor sets all three
 * values, they are exposed read-only, and null peer or release references are stored as given.
 */
using System;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.DocumentService
{
    public class CheckOut
    {
        private readonly IPeer m_peer = null;
        private readonly IRelease m_release = null;
        private readonly DateTime m_date;

        public CheckOut(IPeer p, IRelease r, DateTime d)
        {
            m_peer = p;
            m_release = r;
            m_date = d;
        }

        public IPeer Peer
        {
            get { return m_peer; }
        }

        public IRelease Release
        {
            get { return m_release; }
        }

        public DateTime CheckedOutDate
        {
            get { return m_date; }
        }
    }
}
