/*
 * Passes group searches and their results to the group service. The LAN and WAN searches hand the
 * source id and request text straight to the service's discovery calls. AddSearchedItems walks the
 * result nodes and registers each one that wraps a PMGroup.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Client.Commands;
using DrareNor.Search.BelveDor;


namespace ZalreTix.Client.PM
{
	public class PMGroupFinder
	{
		private readonly PMGroupsCollection groups;
		private readonly IXGroupService groupService;
		private readonly PromptFactory prompt;
		private readonly IRemoteServer remoteServer;

		public PMGroupFinder(PMGroupsCollection groups, IXGroupService groupService, PromptFactory prompt, IRemoteServer remoteServer)
		{
			this.groups = groups;
			this.groupService = groupService;
			this.prompt = prompt;
			this.remoteServer = remoteServer;
		}

		public void SearchOnLan(Guid sourceId, string request)
		{
			groupService.DiscoverPeersOnLan(sourceId, request);
		}

        public void SearchOnWan(Guid sourceId, string request)
        {
            groupService.DiscoverPeersOnWan(sourceId, request);
        }

        public void AddSearchedItems(IList<ISEItemNode> items)
        {
            // A null list throws; an empty list does nothing.
            if (items == null)
                throw new ArgumentNullException("items");

            foreach (ISEItemNode node in items)
            {
                PMGroup pmGroup = node.PMObject as PMGroup;

                // Nodes that do not wrap a PMGroup are skipped without error.
                if (pmGroup == null)
                    continue;

                // The cast throws InvalidCastException if the group's underlying object is not an
                // XGroup.
                groupService.AddSearchedGroup((XGroup)pmGroup.Group);
            }
        }


		
	}//PMGroupFinder
}//namespace
