/*
 * Loads a collection of PM groups from the group service's known groups, and creates finders that
 * work over this collection with the same services.
 */
using System.Collections.Generic;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;

namespace ZalreTix.Client.PM
{
    public class PMGroupsCollection : PMCollection<PMGroup>
    {
        public PMGroupFinder CreateFinder()
        {
            return new PMGroupFinder(this, GroupService, PromptFactory, RemoteServer);
        }

        protected override void LoadItems()
        {
            IList<XGroup> groups = GroupService.GetKnownGroups();
            // Only the group's Id is passed on; the root builds each PM group from it.
            foreach (var group in groups)
                Add(PMZalreTix.Root.CreatePMGroup(group.Id));
        }
    }
}
