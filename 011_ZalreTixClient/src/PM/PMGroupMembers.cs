/*
 * Represents a group's user list as a folder-like node. It keeps the PMGroup it was built for and
 * a members collection created once for that group. Identity, deletion, browsability and
 * description are answered from the group. Verbs and menus are not handled here: ExecuteVerb
 * forwards to the group once the group is accepted, and both menu kinds come from PMGroup.GetMenus
 * with different flags.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Client.PM
{
    public class PMGroupMembers : PMObject
    {
        /// <summary>
        /// Source of Id, GroupId, ParentId, Browsable, IsDeleted and Description.
        /// </summary>
        private readonly PMGroup pmGroup;
        private readonly PMMembersCollection members;

        public PMGroup PMGroup
        {
            get { return pmGroup; }
        }

        public PMGroupMembers(PMGroup pmGroup)
        {
            this.pmGroup = pmGroup;
            // Created once per node, so Members returns the same collection for the node's whole
            // lifetime.
            members = new PMMembersCollection(pmGroup);
        }

        #region IPMObject Members

        public override Guid ParentId
        {
            // The parent is the group itself, unlike PMGroupContent, whose parent id is empty.
            get { return pmGroup.Id; }
        }

        public override bool Rename(string newName)
        {
            throw new NotImplementedException();
        }

        public override bool IsDeleted
        {
            get
            {
                return pmGroup.IsDeleted;
            }
        }

        public override IEnumerable<string> GetListGroupingTypes()
        {
            // Grouping keys for the member list; Title.Users is also the localized key used for
            // Name.
            return new string[] {"moderator", "delegate", "Title.Users"};
        }

        public override bool UseListGrouping
        {
            get { return true; }
        }



        public override string Description
        {
            get { return pmGroup.Description; }
        }


        public override IXObject Object
        {
            get { return pmGroup.Object; }
        }


        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            // Only the lock state and the group-item flag are answered. Every other attribute,
            // including CanDelete and Browsable, gives false.
            switch (attribute)
            {
                case SEItemAttribute.ItemLocked:
                    return PMZalreTix.Root.GroupService.IsLocked(GroupId);

                case SEItemAttribute.IsGroupItem:
                    return true;

                default:
                    return false;
            }
        }


        public override string Name
        {
            get { return Com.EltaNex.Common.Localization.LocalizedString.Get("Title.Users"); }
        }


        public override string RealName
        {
            get { return Name; }
        }


        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            // Verbs for an unaccepted group are dropped without error.
            if (!PMGroup.IsAccepted(GroupId))
                return;

            // Forwards the same nodes and state unchanged, so the group handles verbs raised from
            // this node as its own.
            pmGroup.ExecuteVerb(verb, nodes, state);
        }


        #endregion IPMObject Members

        #region --Public Properties--

        public PMMembersCollection Members { get { return members; } }

        /// <summary>
        /// Get context menus of node
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            // Context and dynamic menus differ only in the second flag passed to the group's menu
            // builder; the objects argument is not read.
            return PMGroup.GetMenus(pmGroup, false, false);
        }


        /// <summary>
        /// 获得动态菜单
        /// </summary>
        public override IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
        {
            return PMGroup.GetMenus(pmGroup, true, false);
        }



        public override PMIconInfo IconInfo
        {
            get
            {
                return new PMIconInfo(IconName.Groups);
            }
        }


        public override bool CanDelete
        {
            get { return false; }
        }


        public override string InfoTip
        {
            get { return string.Empty; }
        }

        public override Guid Id
        {
            get { return pmGroup.Id; }
        }

        public override bool Browsable
        {
            get
            {
                return pmGroup.Browsable;
            }
        }

        public override string ListGroupName
        {
            get
            {
                return string.Empty;
            }
        }

        public override string FullPath
        {
            get
            {
                // Empty path, unlike PMGroupContent, which reports the group's full path.
                return string.Empty;
            }
        }


        public override Guid GroupId
        {
            get { return pmGroup.Id; }
        }


        public override bool IsFolder
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// The members collection is not disposed here.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
