using System;
using System.Collections.Generic;
using ZalreTix.Client.Commands;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// Finds peers on the LAN (answers arrive as PeerDiscovered events) or the WAN, and adds the
    /// peers the user picked as contacts: each is kept locally and asked for acceptance.
    /// </summary>
    public static class PMContactFinder
    {
        public static void SearchOnLan(Guid sourceId, string request)
        {
            PMZalreTix.Root.PeerService.DiscoverPeersOnLan(sourceId, request);
        }

        public static IList<XPeer> SearchOnWan(Guid sourceId, string request)
        {
            return PMZalreTix.Root.PeerService.DiscoverPeersOnWan(sourceId, request);
        }

        /// <summary>
        /// Objects that are not peers are skipped; the acceptance message is asked once, and a
        /// cancelled prompt adds nothing. Returns the number of peers asked.
        /// </summary>
        public static int AddSearchedItems(IEnumerable<IPMObject> items)
        {
            int added = 0;
            PromptMessage prompt = null;
            foreach (IPMObject item in items)
            {
                IPMPeer peer = item as IPMPeer;
                if (peer == null)
                    continue;
                if (prompt == null)
                {
                    prompt = PMZalreTix.Root.PromptFactory.AcceptationMessage();
                    if (prompt.ShowDialog(null) != UIResult.OK)
                        return 0;
                }
                XPeer xpeer = (XPeer)peer.Object;
                PMZalreTix.Root.PeerService.CommitLocally(xpeer);
                PMZalreTix.Root.PeerService.SendAccepationRequest(xpeer, prompt.InputText);
                added++;
            }
            return added;
        }
    }
}
