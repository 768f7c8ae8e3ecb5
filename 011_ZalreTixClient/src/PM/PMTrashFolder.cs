/*
 * Provides the folder node for trash views. Live folders are grouped under
 * "folder_containing_deleted" and deleted ones under "deleted_elts", the same keys
 * GetListGroupingTypes and PMRecycleBin use. Verbs and menus go to PMTrashHelper with the folder's
 * group node, which is created if not yet loaded. Attributes depend on IsDeleted: deleted folders
 * can be deleted, shrink on update and cancel the view, while live folders expand, browse and sync
 * the tree on double-click.
 */
namespace ZalreTix.Client.PM
{
    using System;
    using System.Collections.Generic;
    using ZalreTix.Client.PM.Task;
    using ZalreTix.Client.PM.Task.Common;
    using ZalreTix.Client.UIAdapters;
    using ZalreTix.Remote.Dto;

    /// <summary>
    /// Represent invisible Trash Folder, aggregat deleted documents output.
    /// </summary>
    public class PMTrashFolder : PMFolder {
        #region PMFolder Members
        /// <summary>
        /// Returns the folder's Guid as text.
        /// </summary>
        public override string ToString() {
            return Id.ToString();
        }

        public PMTrashFolder(Guid folderId) : base(folderId, false) {
        }
        public override string ListGroupName
        {
            get{
                return IsDeleted ? "deleted_elts" : "folder_containing_deleted";
            }
        }
        public override IEnumerable<string> GetListGroupingTypes() {
            return new string[] { "folder_containing_deleted", "deleted_elts" };
        }
        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state) {
            // The group node is looked up on each call rather than cached, unlike PMTrashDocument.
            // A group node not loaded yet is created as PMTrashDocument does.
            PMTrashHelper.ExecuteVerb(verb, nodes, state, PMZalreTix.Root.PMGroups[this.GroupId] ?? PMZalreTix.Root.CreatePMGroup(this.GroupId));
        }
        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects) {
            return PMTrashHelper.GetMenus(objects, (PMZalreTix.Root.PMGroups[this.GroupId] ?? PMZalreTix.Root.CreatePMGroup(this.GroupId)).Group);
        }

        public override bool Browsable {
            get { return SupportAttribute(SEItemAttribute.Browsable); }
        }
        /// <summary>
        /// PopulateChildren and every attribute not listed answer false regardless of deletion
        /// state.
        /// </summary>
        public override bool SupportAttribute(SEItemAttribute attribute) {
            switch (attribute) {
                case SEItemAttribute.CanDelete:
                    return IsDeleted;
                case SEItemAttribute.ExpandOnPopulate:
                case SEItemAttribute.Browsable:
                case SEItemAttribute.SyncTreeViewOnDoubleClick:
                    return !IsDeleted;
                case SEItemAttribute.ShrinkOnUpdate:
                case SEItemAttribute.CancelView:
                    return IsDeleted;
                case SEItemAttribute.PopulateChildren:
                    return false;
            }
            return false;
        }
        #endregion
    }
}
