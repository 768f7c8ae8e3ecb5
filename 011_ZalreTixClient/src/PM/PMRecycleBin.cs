/*
 * Stands in for a group's recycle bin as a virtual tree node. Its identity (Id, GroupId, FullPath,
 * ParentId, Object, ListGroupName) is read through the wrapped PMGroup, so the bin shares the
 * group's Id. The list view groups its contents under two keys, "folder_containing_deleted" and
 * "deleted_elts". GetContextMenus offers a single EmptyBin entry, and ExecuteVerb either registers
 * a destroy task over the whole group or refreshes the node. The static Destroy sorts ids into
 * folders and documents before handing them to the folder service.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Remote.Dto;
using ZalreTix.Client.PM.Task;
using ZalreTix.Client.PM.Task.Common;
using ZalreTix.Client.UIAdapters;

namespace ZalreTix.Client.PM
{
    /// <summary>
    /// Recycle bin virtual PM node
    /// </summary>
    /// <remarks>
    /// Login and host node has a PMRecycleBin node, logical deleted document and folder
    /// wouldn't show in their group node.
    /// </remarks>
    public class PMRecycleBin : PMObject
    {
        /// <summary>
        /// Renaming always fails; the displayed name comes from localization instead.
        /// </summary>
        public override bool Rename(string newName)
        {
            return false;
        }

        private readonly PMGroup pmGroup;

        public override bool UseListGrouping
        {
            get { return true; }
        }

        /// <summary>
        /// The group is required because every identity property reads through it; null throws
        /// ArgumentNullException.
        /// </summary>
        internal PMRecycleBin(PMGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            pmGroup = group;
        }

        public override bool Browsable
        {
            // SupportAttribute answers true for Browsable, so this is always true.
            get { return this.SupportAttribute(SEItemAttribute.Browsable); }
        }

        public override Guid GroupId
        {
            get { return pmGroup.Id; }
        }

        public override string FullPath
        {
            get { return pmGroup.FullPath; }
        }

        public override Guid ParentId
        {
            get { return pmGroup.ParentId; }
        }

        public override bool IsDeleted
        {
            //Recyclebn won't show in recyclebin.
            get { return false; }
        }

        /// <summary>
        /// These keys match the ListGroupName values that PMTrashFolder and PMTrashDocument return
        /// for live folders holding deleted items and for deleted items.
        /// </summary>
        public override IEnumerable<string> GetListGroupingTypes()
        {
            return new string[] { "folder_containing_deleted", "deleted_elts" };
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        public override IXObject Object
        {
            get { return pmGroup.Object; }
        }

        /// <summary>
        /// Only ExpandOnPopulate, Browsable and DropTarget answer true; every other attribute,
        /// listed or not, answers false.
        /// </summary>
        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            switch (attribute)
            {
                case SEItemAttribute.ExpandOnPopulate:
                    return true;
                case SEItemAttribute.Browsable:                    
                    return true;
                case SEItemAttribute.Sortable:
                    return false;
                case SEItemAttribute.DropTarget:
                    return true;
                case SEItemAttribute.CanMove:
                case SEItemAttribute.CanCopy:
                    return false;
                case SEItemAttribute.OpenViewOnDoubleClick:
                    return false;
                case SEItemAttribute.CustomViewOnDoubleClick:
                    return false;
            }
            return false;
        }

        public override string Name
        {
            get { return Com.EltaNex.Common.Localization.LocalizedString.Get("deleted_node"); }
        }

        public override string RealName
        {
            get { return Name; }
        }

        /// <summary>
        /// Every verb is ignored unless the group is accepted; verbs other than EmptyBin and
        /// Refresh do nothing.
        /// </summary>
        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            if (!PMGroup.IsAccepted(GroupId))
                return;

            switch (verb)
            {
                case PMMenuVerb.EmptyBin:
                    EmptyBin();
                    break;
                case PMMenuVerb.Refresh:
                    this.Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
                    break;
            }
        }

        /// <summary>
        /// Clear current recycle bin.
        /// </summary>
        private void EmptyBin()
        {
            // The destroy task gets the group's XGroup together with a one-item list holding the
            // group node itself, not the individual deleted items.
            TaskPlayer.Register(FileFolderDestroyingTask.CreateDestroyItemsTask((XGroup)pmGroup.Object, new List<IPMObject>(){pmGroup}));
        }


        /// <summary>
        /// A null sequence does nothing. Each id is checked as a folder first, so an id that tests
        /// as both is recorded as a folder, and ids that are neither are left out. A repeated id
        /// makes Dictionary.Add throw. Destroy is still called when no id matched.
        /// </summary>
        public static void Destroy(IEnumerable<Guid> guids, Guid groupId)
        {
            if (guids != null)
            {
                Dictionary<Guid, string> objIdToType = new Dictionary<Guid, string>();
                foreach (Guid guid in guids)
                {
                    if (PMZalreTix.Root.FolderService.IsFolder(guid))
                        objIdToType.Add(guid, "Folder");
                    else if (PMZalreTix.Root.DocumentService.IsDocument(guid))
                        objIdToType.Add(guid, "Docume");
                }
                PMZalreTix.Root.FolderService.Destroy(groupId, objIdToType);
            }
        }


        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            // Id equals the group's Id, so the entry is enabled only for an accepted group that
            // has deleted items.
            PMMenu menu = new PMMenu("trash_empty", "Menu.EmptyBin", PMMenuVerb.EmptyBin)
            {
                Enabled = PMGroup.IsAccepted(Id) && PMZalreTix.Root.GroupService.HasDeletedItems(Id)
            };
            return new PMMenu[] { menu };
        }

        private PMIconInfo iconInfo;
        public override PMIconInfo IconInfo
        {
            get
            {
                // Double-checked locking on this creates the icon once and reuses it on later
                // calls.
                if (iconInfo == null)
                {
                    lock (this)
                    {
                        if (iconInfo == null)
                            iconInfo = new PMIconInfo(IconName.RecycleBin);
                    }
                }
                return iconInfo;
            }
        }

        public override string InfoTip
        {
            get { return string.Empty; }
        }

        public override Guid Id
        {
            get { return pmGroup.Id; }
        }

        public override string ListGroupName
        {
            get { return pmGroup.ListGroupName; }
        }

        public override bool IsFolder
        {
            get { return true; }
        }

        public override void Dispose()
        {
        }
    }
}
