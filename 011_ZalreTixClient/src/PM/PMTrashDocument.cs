/*
 * Provides the document node for trash views. The group node is resolved once at construction,
 * reusing a loaded one or creating it, and verbs and menus go to PMTrashHelper with that group.
 * Deleted documents report the "deleted_elts" list group.
 */
namespace ZalreTix.Client.PM {
    using System;
    using System.Collections.Generic;
    using ZalreTix.Remote.Dto;

    public class PMTrashDocument : PMDocument {
        private readonly PMGroup pmGroup;

        /// <summary>
        /// Do not call this ctor, advance user only.
        /// </summary>
        /// <param name="documentId"></param>
        public PMTrashDocument(Guid documentId) : base(documentId) {
            // The base constructor has already run, so GroupId is available here.
            this.pmGroup = PMZalreTix.Root.PMGroups[this.GroupId];
            if (this.pmGroup == null)
            {
                this.pmGroup = PMZalreTix.Root.CreatePMGroup(this.GroupId);
            }
        }


        public override string ListGroupName
        {
            get
            {
                if (!IsDeleted)
                    return base.ListGroupName;
                return "deleted_elts";
            }
        }

        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state) {
            PMTrashHelper.ExecuteVerb(verb, nodes, state, pmGroup);
        }

        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects) {
            return PMTrashHelper.GetMenus(objects, pmGroup.Group);
        }
    }
}
