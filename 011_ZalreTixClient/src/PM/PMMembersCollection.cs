/*
 * Fills a group's member list. A browsable group gets one PMMember per peer that GroupService
 * reports for it, built through Root.CreatePMMember. Any other group has its list cleared.
 */
using System.Collections.Generic;
using ZalreTix.Client.Commands;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;


namespace ZalreTix.Client.PM
{
    public class PMMembersCollection : PMCollection<PMMember>
    {
        private readonly PMGroup group;

        public PMMembersCollection(PMGroup group)
        {
            this.group = group;
        }

        protected override void LoadItems()
        {
            if (this.group.Browsable)
            {
                IList<XPeer> peers = PMZalreTix.Root.GroupService.GetPeers(group.Id);

                foreach (XPeer member in peers)
                {
                    Add(PMZalreTix.Root.CreatePMMember(member, this.group));
                }
            }
            else
            {
                Clear();
            }
        }
    }
}
