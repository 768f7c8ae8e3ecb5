/*
 * Lists checked-out documents, either across every group or under one parent, and keeps the list
 * current from document events. The constructor builds the checked-out collection from all groups
 * when no parent is given, or from that single parent otherwise. It then subscribes two handlers
 * to the root observer. Each handler removes a tracked document once it is checked in or its
 * changed data shows it is no longer checked out. Dispose unsubscribes both handlers.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.Localization;


namespace ZalreTix.Client.PM
{
    /// <summary>
    /// Document which has been not sync to myself
    /// </summary>
    public class PMNotSyncDocument : PMObject
    {
        private readonly PMDocumentsCheckedOutCollection documents;
        /// <summary>
        /// Empty means all groups; otherwise it holds the parent's id, which both handlers use to
        /// filter events.
        /// </summary>
        private readonly Guid parentId = Guid.Empty;

        public PMNotSyncDocument(IPMObject parent)
        {
            if (parent == null)
            {
                List<IPMObject> groups = new List<IPMObject>();
                // Groups are reloaded first, then every loaded group becomes a source for the
                // collection.
                PMZalreTix.Root.PMGroups.LoadItems(false);
                foreach (PMGroup group in PMZalreTix.Root.PMGroups)
                {
                    groups.Add(group);
                }
                documents = new PMDocumentsCheckedOutCollection(groups);
            }
            else
            {
                parentId = parent.Id;
                documents = new PMDocumentsCheckedOutCollection(new IPMObject[] { parent });
            }
            // subcribe document event
            PMZalreTix.Root.Observer.Subcribe2Event(EventType.DocumentCheckedIn, DocumentCheckedIn);
            // doc event
            PMZalreTix.Root.Observer.Subcribe2Event(EventType.DocumentDataChanged, DocumentDataChanged);
        }


        void DocumentDataChanged(object sender, EventArgs e)
        {
            XDocumentEventArgs args = e as XDocumentEventArgs;
            if (args == null)
                return;
            // With a parent set, an event is ignored unless its document's folder id or group id
            // equals that parent. The parent may therefore be either a folder or a group.
            if (parentId != Guid.Empty &&
                (args.Document == null || args.Document.FolderId != ParentId) &&
                (args.Document == null || args.Document.GroupId != ParentId))
            {
                return;
            }
            // A tracked document that is no longer checked out is removed. Untracked documents are
            // never added here, so events only shrink the list.
            if (Documents[args.Document.Id] != null)
            {
                if (!args.Document.IsCheckOut)
                {
                    Documents.Remove(args.Document.Id);
                }
            }
        }

        void DocumentCheckedIn(object sender, EventArgs e)
        {
            XDocumentCheckedInOutArgs args = e as XDocumentCheckedInOutArgs;
            if (args == null)
                return;
            if (parentId != Guid.Empty &&
                (args.Document == null || args.Document.FolderId != ParentId) &&
                (args.Document == null || args.Document.GroupId != ParentId))
            {
                return;
            }
            // A check-in removes the document whenever it is tracked, without reading IsCheckOut.
            PMDocument document = Documents[args.Document.Id];
            if (document != null)
            {
                Documents.Remove(document.Id);
            }
        }

        public override Guid GroupId { get { return Guid.Empty; } }

        public override string FullPath { get { return string.Empty; } }

        public override Guid ParentId { get { return parentId; } }

        public override bool IsDeleted { get { return false; } }

        public override string Description { get { return string.Empty; } }

        public override IXObject Object { get { return null; } }

        public override string Name { get { return LocalizedString.Get("Menu.ChkOutFiles"); } }

        public override string RealName { get { return Name; } }

        public override PMIconInfo IconInfo { get { return null; } }

        public override string InfoTip { get { return Name; } }

        public override Guid Id { get { return Guid.Empty; } }

        public override string ListGroupName { get { return string.Empty; } }

        public PMDocumentsCheckedOutCollection Documents { get { return documents; } }

        public override bool IsFolder { get { return true; } }

        public override bool Rename(string newName)
        {
            return false;
        }

        public override IEnumerable<string> GetListGroupingTypes()
        {
            // Grouping keys cover both document kinds and member kinds.
            return new string[] { "files_node", "file", "moderator", "delegate", "Title.Users" };
        }


        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            return false;
        }

        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            throw new NotImplementedException();
        }

        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            return null;
        }

        /// <summary>
        /// Detaches the two handlers registered in the constructor; until this runs, the observer
        /// keeps invoking them.
        /// </summary>
        public override void Dispose()
        {
            // unsubcribe file event
            PMZalreTix.Root.Observer.Unsubcribe2Event(EventType.DocumentCheckedIn, DocumentCheckedIn);
            // doc event
            PMZalreTix.Root.Observer.Unsubcribe2Event(EventType.DocumentDataChanged, DocumentDataChanged);
        }
    }
}
